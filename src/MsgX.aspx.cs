/*
 * Drives a message grid page: it loads the current staff row and a message table, keeps both in
 * ViewState, and rebinds a paged GridView from the stored message table after each change. The
 * first GET does the initial load. Later postbacks either re-query through LoadMessages (tree
 * selection, query) or send a command through Data().Edit and then patch the stored table to match
 * (delete, reply, add). The first row of the staff table supplies the privilege value, the id and
 * the fields copied into labels and new rows. RowCommand fills the detail labels, and
 * ButtonFeedbackOk reads LabelID back, so a row must be opened before a reply is sent.
 */
using System;
using System.Data;

namespace BridaNix
{
    [System.ComponentModel.LicenseProvider(typeof(PageLicenseProvider))]
    public partial class MsgX : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (ProtectedText.Check(72))
            { 
                // Postbacks return at once because the staff and message tables already live in
                // ViewState; reloading here would overwrite a filtered or edited table before the
                // event handler runs.
                if (IsPostBack) { return; }
                ViewState[ProtectedText.Get(7628)] = new Auth().GetValidatedStaffTable();
                // Without a staff table, nothing else can be derived, so the grid is left unbound.
                if (ViewState[ProtectedText.Get(7628)] == null) { return; }

                // Reads Rows[0], so the staff table must hold at least one row. The value is
                // compared as a string here, but other handlers cast the same cell to int.
                string myPrivilege = ((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(2256)].ToString();
                // Compares the privilege with the raw query string after stripping the leading
                // '?'. For example, "?2" becomes "2". A mismatch only writes text to the response;
                // loading carries on.
                if (myPrivilege != ClientQueryString.TrimStart('?')) { Response.Write(ProtectedText.Get(198)); }
                // For these two privilege values, the query area, the feedback row and its button
                // are hidden.
                if (myPrivilege == ProtectedText.Get(8070) || myPrivilege == ProtectedText.Get(8518))
                {
                    queryPart.Visible = false;
                    feedBack.Visible = false;
                    ButtonFeedbackOk.Visible = false;
                }

                // The first load uses a fixed selection value instead of the tree's selection,
                // since no tree node has been chosen yet.
                ViewState[ProtectedText.Get(8524)] = LoadMessages(ProtectedText.Get(3224), (DataTable)ViewState[ProtectedText.Get(7628)]);
                GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
                GridViewMessage.DataBind();
            }
        }


        protected void TreeViewMessage_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Re-queries the database for the new node, which discards any query filter applied
            // earlier.
            ViewState[ProtectedText.Get(8524)] = LoadMessages(TreeViewMessage.SelectedValue, (DataTable)ViewState[ProtectedText.Get(7628)]);
            GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
            GridViewMessage.DataBind();
        }


        protected void ButtonQuery_Click(object sender, EventArgs e)
        {
            // Starts from a fresh load for the current node, so each query filters the full set
            // rather than narrowing the last result.
            ViewState[ProtectedText.Get(8524)] = LoadMessages(TreeViewMessage.SelectedValue, (DataTable)ViewState[ProtectedText.Get(7628)]);
            ((DataTable)ViewState[ProtectedText.Get(8524)]).DefaultView.RowFilter = DropDownListQuery.SelectedValue + ProtectedText.Get(8562) + TextBoxQuery.Text.Replace("'", "''") +ProtectedText.Get(192);
            // ToTable copies only the rows that pass the filter, and that copy replaces the stored
            // table. Paging, delete and reply then all work on the filtered rows.
            ViewState[ProtectedText.Get(8524)] = ((DataTable)ViewState[ProtectedText.Get(8524)]).DefaultView.ToTable();
            GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
            GridViewMessage.DataBind();
        }


        protected void ButtonDeleteMessage_Click(object sender, EventArgs e)
        {
            if (ProtectedText.Check(76))
            { 
                bool flag = false;
                // Privilege and work number come from the cached staff row; they decide which
                // delete command applies to each checked message.
                int currentPrivilege = (int)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(2256)];
                string myId = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(3300)];
                // GridViewMessage.Rows holds only the rows of the current page, so checked rows on
                // other pages are never visited.
                for (int i = 0; i < GridViewMessage.Rows.Count; i++)
                {
                    System.Web.UI.WebControls.CheckBox cb = (System.Web.UI.WebControls.CheckBox)GridViewMessage.Rows[i].FindControl(ProtectedText.Get(2766));
                    if (cb.Checked)
                    {
                        flag = true;
                        int id = (int)GridViewMessage.DataKeys[i][ProtectedText.Get(1976)];
                        // A privilege-1 user deleting another person's message gets one command;
                        // deleting one's own message, or any other privilege, gets the other.
                        if (currentPrivilege == 1 && myId != (string)GridViewMessage.DataKeys[i][ProtectedText.Get(3300)])
                        {
                            // The message id is appended to the command text.
                            new Data().Edit(ProtectedText.Get(8574) + id);
                        }
                        else
                        {
                            // The message id is appended to the command text.
                            new Data().Edit(ProtectedText.Get(8666) + id);
                        }
                        ((DataTable)ViewState[ProtectedText.Get(8524)]).Rows.Remove(((DataTable)ViewState[ProtectedText.Get(8524)]).Select(ProtectedText.Get(7976) + id)[0]);
                    }
                }
                // If no box was checked, a message box is shown and the grid is not rebound.
                if (!flag)
                {
                    new Utils().WebMessageBox2(UpdatePanelMain, ProtectedText.Get(2798));
                    return;
                }
                // The removed rows have already been taken out of the stored table, so rebinding
                // shows the result without querying again.
                GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
                GridViewMessage.DataBind();
            }
        }


        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the header checkbox state onto every row checkbox on the current page.
            System.Web.UI.WebControls.CheckBox cb = (System.Web.UI.WebControls.CheckBox)GridViewMessage.HeaderRow.FindControl(ProtectedText.Get(2898));
            for (int i = 0; i < GridViewMessage.Rows.Count; i++)
            {
                System.Web.UI.WebControls.CheckBox cbThis = (System.Web.UI.WebControls.CheckBox)GridViewMessage.Rows[i].FindControl(ProtectedText.Get(2766));
                cbThis.Checked = cb.Checked;
            }
        }


        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the header checkbox in step with the rows: it ends up checked only when all
            // rows on the page are checked. With zero rows, flag stays true and the header becomes
            // checked.
            System.Web.UI.WebControls.CheckBox cb = (System.Web.UI.WebControls.CheckBox)GridViewMessage.HeaderRow.FindControl(ProtectedText.Get(2898));
            bool flag = true;
            for (int i = 0; i < GridViewMessage.Rows.Count; i++)
            {
                System.Web.UI.WebControls.CheckBox cbThis = (System.Web.UI.WebControls.CheckBox)GridViewMessage.Rows[i].FindControl(ProtectedText.Get(2766));
                flag = flag && cbThis.Checked;
            }
            cb.Checked = flag;
        }


        protected void GridViewMessage_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
        {
            // Ignores out-of-range requests. For example, with PageCount 3, index 3 or -1 leaves
            // the page unchanged.
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewMessage.PageCount)
            { return; }
            GridViewMessage.PageIndex = e.NewPageIndex;
            GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
            GridViewMessage.DataBind();
        }


        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            System.Web.UI.WebControls.DropDownList dropDownList = (System.Web.UI.WebControls.DropDownList)GridViewMessage.BottomPagerRow.FindControl(ProtectedText.Get(2822));
            // SelectedIndex can serve as the page index because GridViewMessage_DataBound fills
            // this list with pages 1..PageCount in order. Choosing "3" (index 2) sets PageIndex 2.
            GridViewMessage.PageIndex = dropDownList.SelectedIndex;
            GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
            GridViewMessage.DataBind();
        }


        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            System.Web.UI.WebControls.DropDownList dropDownList = (System.Web.UI.WebControls.DropDownList)GridViewMessage.BottomPagerRow.FindControl(ProtectedText.Get(2854));
            // int.Parse throws FormatException if the selected value is not a whole number.
            GridViewMessage.PageSize = int.Parse(dropDownList.SelectedValue);
            GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
            GridViewMessage.DataBind();
        }


        protected void GridViewMessage_DataBound(object sender, EventArgs e)
        {
            if (ProtectedText.Check(80))
            { 
                // The handler returns when there is no bottom pager row, for example when paging
                // is off.
                if (GridViewMessage.BottomPagerRow == null) { return; }
                // Sets the pager row visible explicitly, regardless of the state the grid gave it.
                GridViewMessage.BottomPagerRow.Visible = true;
                System.Web.UI.WebControls.DropDownList dropDownListGo = (System.Web.UI.WebControls.DropDownList)GridViewMessage.BottomPagerRow.FindControl(ProtectedText.Get(2822));
                for (int i = 0; i < GridViewMessage.PageCount; i++)
                {
                    // Items are shown one-based. With PageCount 3 the list holds "1", "2", "3",
                    // and the item at the current PageIndex is selected.
                    int pageNumber = i + 1;
                    System.Web.UI.WebControls.ListItem listItem = new System.Web.UI.WebControls.ListItem(pageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (i == GridViewMessage.PageIndex) { listItem.Selected = true; }
                    dropDownListGo.Items.Add(listItem);
                }
                System.Web.UI.WebControls.DropDownList dropDownListPageSize = (System.Web.UI.WebControls.DropDownList)GridViewMessage.BottomPagerRow.FindControl(ProtectedText.Get(2854));
                // The current PageSize must match a value already in the list; if it does not,
                // setting SelectedValue throws ArgumentOutOfRangeException.
                dropDownListPageSize.SelectedValue = GridViewMessage.PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        protected void GridViewMessage_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            if (ProtectedText.Check(84))
            { 
                // Header, footer and pager rows are skipped; only data rows are adjusted.
                if (e.Row.RowType != System.Web.UI.WebControls.DataControlRowType.DataRow) { return; }
                int privilege = (int)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(2256)];
                // For privilege 2 or 3, the text of the link button in cell 9 is replaced.
                if (privilege == 2 || privilege == 3)
                { ((System.Web.UI.WebControls.LinkButton)e.Row.Cells[9].FindControl(ProtectedText.Get(8732))).Text = ProtectedText.Get(8764); }
                string message = e.Row.Cells[6].Text;
                // Cell text longer than 8 characters is cut to its first 7 plus a suffix, and the
                // full text moves to the tooltip. A 10-character message shows 7 characters plus
                // the suffix. Text of exactly 8 characters is left alone.
                if (message.Length > 8)
                {
                    e.Row.Cells[6].Text = message.Substring(0, 7) + ProtectedText.Get(8772);
                    e.Row.Cells[6].ToolTip = message;
                }
                string feedback = e.Row.Cells[8].Text;
                // When the feedback cell equals this value, the row's link button turns red.
                if (feedback == ProtectedText.Get(8782))
                { ((System.Web.UI.WebControls.LinkButton)e.Row.Cells[9].FindControl(ProtectedText.Get(8732))).ForeColor = System.Drawing.Color.Red; }
                // The same 8/7 truncation is applied to the feedback cell.
                if (feedback.Length <= 8) { return; }
                e.Row.Cells[8].Text = feedback.Substring(0, 7) + ProtectedText.Get(8772);
                e.Row.Cells[8].ToolTip = feedback;
            }
        }


        protected void GridViewMessage_RowCommand(object sender, System.Web.UI.WebControls.GridViewCommandEventArgs e)
        {
            // The body runs only when ProtectedText.Check(88) returns false, and only for the
            // matching command name.
            if (!ProtectedText.Check(88))
            {
                if (e.CommandName != ProtectedText.Get(8732)) { return; }
                // CommandArgument is parsed as a row index into DataKeys, which covers only the
                // rows of the current page.
                System.Web.UI.WebControls.DataKey dataKey = GridViewMessage.DataKeys[int.Parse(e.CommandArgument.ToString())];
                // Finds the stored row by the key's id; [0] throws IndexOutOfRangeException if no
                // row matches.
                DataRow dataRow = ((DataTable)ViewState[ProtectedText.Get(8524)]).Select(ProtectedText.Get(7976) + dataKey[ProtectedText.Get(1976)])[0];
                LabelID.Text = dataRow[ProtectedText.Get(1976)].ToString();
                LabelWorkNumber1.Text = dataRow[ProtectedText.Get(3300)].ToString();
                LabelUserName1.Text = dataRow[ProtectedText.Get(7608)].ToString();
                LabelDepartment1.Text = dataRow[ProtectedText.Get(3324)].ToString();
                LabelMessageTime.Text = dataRow[ProtectedText.Get(8798)].ToString();
                // The message and feedback texts are HTML-encoded before display; the other labels
                // are assigned as they are.
                LabelMessage.Text = Server.HtmlEncode(dataRow[ProtectedText.Get(8824)].ToString());
                LabelFeedbackTime.Text = dataRow[ProtectedText.Get(8842)].ToString();
                LabelFeedback.Text = Server.HtmlEncode(dataRow[ProtectedText.Get(8870)].ToString());
            }
        }


        protected void ButtonFeedbackOk_Click(object sender, EventArgs e)
        {
            if (ProtectedText.Check(92))
            { 
                DateTime myTime = DateTime.Now;
                string time = myTime.ToString(ProtectedText.Get(3734));
                // Single quotes in the reply are doubled before the text is spliced into the
                // command.
                string command = ProtectedText.Get(8890) + TextAreaFeedback.Value.Replace("'", "''");
                // The message id comes from LabelID, which RowCommand set when the row was opened.
                command += ProtectedText.Get(8956) + time + ProtectedText.Get(8998) + LabelID.Text;
                new Data().Edit(command);
                // After the database edit, the same reply and time are written into the stored
                // row, so rebinding shows them without a reload.
                DataRow dataRow = ((DataTable)ViewState[ProtectedText.Get(8524)]).Select(ProtectedText.Get(7976) + LabelID.Text)[0];
                dataRow.BeginEdit();
                dataRow[ProtectedText.Get(8870)] = TextAreaFeedback.Value;
                dataRow[ProtectedText.Get(8842)] = time;
                dataRow.EndEdit();
                LabelFeedbackTime.Text = time;
                LabelFeedback.Text = Server.HtmlEncode(TextAreaFeedback.Value);
                GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
                GridViewMessage.DataBind();
            }
        }


        protected void ButtonAddMessage_Click(object sender, EventArgs e)
        {
            // Copies fields from the staff row into the add-message panel's labels for display.
            LabelWorkNumber2.Text = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(3300)];
            LabelUserName2.Text = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(7608)];
            LabelDepartment2.Text= (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(3324)];
        }


        protected void ButtonAddMessageOk_Click(object sender, EventArgs e)
        {
            // The body runs only when ProtectedText.Check(96) returns false.
            if (!ProtectedText.Check(96))
            {
                DataTable dataTable = new Data().Inquiry(ProtectedText.Get(9028)).Tables[0];
                // The new id is the queried value plus one. For example, 41 becomes 42. When that
                // cell prints as empty, as a database null does, the id starts at 1.
                int messageId = dataTable.Rows[0][0].ToString() == "" ? 1 : (int)dataTable.Rows[0][0] + 1;
                int uId = (int)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(1976)];
                string uWorkNum = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(3300)];
                string uName = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(7608)];
                string uDep = (string)((DataTable)ViewState[ProtectedText.Get(7628)]).Rows[0][ProtectedText.Get(3324)];
                DateTime myTime = DateTime.Now;
                string time = myTime.ToString(ProtectedText.Get(3734));
                string message = TextAreaMessage.Value;
                // The new message's id, user id, time and text are spliced into the command; only
                // the text has its quotes doubled.
                string command = ProtectedText.Get(9086) + messageId + ProtectedText.Get(9218) + uId
                               + ProtectedText.Get(9226) + time + ProtectedText.Get(9236) + message.Replace("'", "''") + ProtectedText.Get(1880);
                new Data().Edit(command);
                // The new row is built from the staff fields and the same time string. Feedback
                // columns are left unset.
                DataRow dataRow = ((DataTable)ViewState[ProtectedText.Get(8524)]).NewRow();
                dataRow.BeginEdit();
                dataRow[ProtectedText.Get(1976)] = messageId;
                dataRow[ProtectedText.Get(3300)] = uWorkNum;
                dataRow[ProtectedText.Get(7608)] = uName;
                dataRow[ProtectedText.Get(3324)] = uDep;
                dataRow[ProtectedText.Get(8798)] = time;
                dataRow[ProtectedText.Get(8824)] = message;
                dataRow.EndEdit();
                ((DataTable)ViewState[ProtectedText.Get(8524)]).Rows.InsertAt(dataRow, 0);
                new Utils().ScriptExecute2(UpdatePanelMain, ProtectedText.Get(9248));
                new Utils().WebMessageBox2(UpdatePanelMain, ProtectedText.Get(9322));
                GridViewMessage.DataSource = ViewState[ProtectedText.Get(8524)];
                GridViewMessage.DataBind();
            }
        }


        private static DataTable LoadMessages(string TreeViewMessageSelectedValue, DataTable AuthTable)
        {
            // Both strings start null. If Check(100) is true, selectedValue stays null, so neither
            // branch below matches. The null command then concatenates as an empty string, leaving
            // only the final fragment.
            string command = null;
            string selectedValue = null;
            if (!ProtectedText.Check(100))
            {
                command = ProtectedText.Get(9340);
                // For privilege 1, one fixed fragment is appended. Any other privilege appends a
                // fragment followed by the user's id, which ties the query to that user.
                if ((int)AuthTable.Rows[0][ProtectedText.Get(2256)] == 1)
                { command += ProtectedText.Get(9768); }
                else
                {
                    command += ProtectedText.Get(9816) + AuthTable.Rows[0][ProtectedText.Get(1976)];
                }
                selectedValue = TreeViewMessageSelectedValue;
            }
            // Each of the two known tree values adds its own fragment; any other value adds
            // nothing.
            if (selectedValue == ProtectedText.Get(3200))
            {
                command += ProtectedText.Get(9858);
            }
            else if (selectedValue == ProtectedText.Get(8070))
            {
                command += ProtectedText.Get(9974);
            }

            command += ProtectedText.Get(10098);

            // Only the first table of the returned DataSet is used.
            return new Data().Inquiry(command).Tables[0];
        }
    }
}
