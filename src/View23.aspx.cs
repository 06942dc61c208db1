/*
 * Shows the signed-in staff member's details and a grid of order rows chosen by a query template,
 * which can be narrowed to a month range and exported. The first request stores the staff table in
 * ViewState, then binds the labels and the template list, and then loads the grid. Later postbacks
 * read "StaffTable" and "WesTb" back from ViewState instead of authenticating again. getData sends
 * one SQL batch that fills a temp table from the template's conditions, returns it and drops it.
 * The query, paging and export handlers all work on the DataTable kept under "WesTb".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;

namespace BridaNix
{
    public class View23 : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        protected Label LabelWorkNumber;
        protected Label LabelUserName;
        protected Label LabelDepartment;
        protected Label LabelTel;
        protected Label LabelMobile;
        protected Label LabelEmail;
        protected DropDownList DropDownListTemplate;
        protected HtmlInputText dateTime1;
        protected HtmlInputText dateTime2;
        protected Button ButtonQuery;
        protected Button ButtonExportWesTb;
        protected GridView GridViewWesTb;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
                return;

            // The staff table is kept in ViewState so postback handlers can read the staff number
            // without calling Auth again. A null result ends the load with no labels or grid
            // bound.
            ViewState["StaffTable"] = new Auth().GetValidatedStaffTable();
            if (ViewState["StaffTable"] == null)
                return;
            // Rows[0] assumes the staff table has at least one row.
            var user = ((DataTable)ViewState["StaffTable"]).Rows[0]["StaffNum"].ToString();
            // ClientQueryString excludes the '?', and TrimStart removes any that remain, so "?A1"
            // compares as "A1". On a mismatch a script is written into the response, and loading
            // continues either way.
            if (user != ClientQueryString.TrimStart('?'))
            {
                Response.Write("<script>CKClient.clear();</script>");
            }

            staffInfoBind((DataTable)ViewState["StaffTable"]);
            // The template list must be bound before getData reads its selection. On first load
            // the placeholder item is selected, so getData returns null and the grid binds empty.
            dropDownListBind();

            ViewState["WesTb"] = getData(DropDownListTemplate.SelectedItem.Text, DropDownListTemplate.SelectedValue, (String)((DataTable)ViewState["StaffTable"]).Rows[0]["StaffNum"]);
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void DropDownListTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the template re-queries from scratch, which discards any month filter
            // applied by ButtonQuery.
            ViewState["WesTb"] = getData(DropDownListTemplate.SelectedItem.Text, DropDownListTemplate.SelectedValue, (String)((DataTable)ViewState["StaffTable"]).Rows[0]["StaffNum"]);
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonQuery_Click(object sender, EventArgs e)
        {
            if (dateTime1.Value == "")
            {
                new Utils().WebMessageBox2(this.UpdatePanelMain, "売上登録日の月を指定してください。");
                return;
            }
            if (dateTime2.Value == "")
            {
                new Utils().WebMessageBox2(this.UpdatePanelMain, "出荷完了日の月を指定してください。");
                return;
            }

            // Assumes values shaped as a four-digit year, a separator and a two-digit month. A
            // shorter value makes Substring throw ArgumentOutOfRangeException.
            string start_year = dateTime1.Value.Substring(0, 4);
            string start_month = dateTime1.Value.Substring(5, 2);
            string end_year = dateTime2.Value.Substring(0, 4);
            string end_month = dateTime2.Value.Substring(5, 2);
            // Re-fetching means the month filter always applies to the full template result, not
            // to a table that is already filtered.
            ViewState["WesTb"] = getData(DropDownListTemplate.SelectedItem.Text, DropDownListTemplate.SelectedValue, (String)((DataTable)ViewState["StaffTable"]).Rows[0]["StaffNum"]);
            if (ViewState["WesTb"] == null)
            {
                new Utils().WebMessageBox2(this.UpdatePanelMain, "検索条件を選択してください。");
                return;
            }
            ((DataTable)ViewState["WesTb"]).DefaultView.RowFilter = "(売上年度>'" + start_year +
                "' or (売上年度='" + start_year + "' and 売上月度>=" + start_month +
                ")) and (売上年度<'" + end_year +
                "' or (売上年度='" + end_year + "' and 売上月度<=" + end_month +
                "))";
            // The filter above keeps the inclusive range from the start month to the end month,
            // comparing the year as text and the month as a number. For example, start Y-11 and
            // end (Y+1)-02 keeps months 11–12 of Y and months 1–2 of Y+1. ToTable copies only the
            // visible rows, so paging and export then see the filtered set.
            ViewState["WesTb"] = ((DataTable)ViewState["WesTb"]).DefaultView.ToTable();
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonExportWesTb_Click(object sender, EventArgs e)
        {
            bool anyChecked = false;
            // Clone copies the schema without rows. The fallback gives an empty schema when
            // nothing has been queried.
            DataTable newTable = (ViewState["WesTb"] as DataTable ?? new DataTable()).Clone(); // 検索条件を選択していない時は行がない

            // GridViewWesTb.Rows and DataKeys cover only the current page, so only ticked rows on
            // that page are exported.
            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox SelectWesTb = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                if (SelectWesTb.Checked)
                {
                    anyChecked = true;
                    String Key = GridViewWesTb.DataKeys[i]["ID"].ToString();
                    // The match uses both ID and RowGUID because getData can insert the same ID
                    // once per matching template condition, each copy tagged with that condition's
                    // RowGUID.
                    newTable.ImportRow(((DataTable)ViewState["WesTb"]).Select("ID = " + Key + " and RowGUID = '" + GridViewWesTb.DataKeys[i]["RowGUID"] + "'")[0]);
                }
            }

            if (! anyChecked)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "あなたは一つも行を選択していません!");
                return;
            }
            // This drops the first column, which is SelectFlag in the table getData builds.
            newTable.Columns.RemoveAt(0);
            new Data().DataTable2Excel(newTable, "yieldinquiry");
        }

        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the header checkbox state onto every row checkbox on the current page.
            CheckBox CheckBoxAll = (CheckBox)GridViewWesTb.HeaderRow.FindControl("CheckBoxSelectAll");

            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox chkBox = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                chkBox.Checked = CheckBoxAll.Checked;
            }
        }

        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox CheckBoxAll = (CheckBox)GridViewWesTb.HeaderRow.FindControl("CheckBoxSelectAll");
            // The header box ends up ticked only when every row on the page is ticked. A page with
            // no rows leaves it ticked.
            Boolean allSelected = true;

            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox SelectWesTb = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                allSelected = allSelected && SelectWesTb.Checked;
            }

            CheckBoxAll.Checked = allSelected;
        }

        protected void GridViewWesTb_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewWesTb.PageCount)
                return;

            GridViewWesTb.PageIndex = e.NewPageIndex;
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlistpagerTop = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListGo");
            // GridViewWesTb_DataBound fills this list with the pages 1..PageCount in order, so
            // SelectedIndex equals the zero-based page index.
            GridViewWesTb.PageIndex = ddlistpagerTop.SelectedIndex;
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlistpagerTop = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListPageSize");
            // After rebinding, GridViewWesTb_DataBound sets this list's SelectedValue back to
            // PageSize, so that value has to be one of the list's items.
            GridViewWesTb.PageSize = Int32.Parse(ddlistpagerTop.SelectedValue);
            GridViewWesTb.DataSource = ViewState["WesTb"];
            GridViewWesTb.DataBind();
        }

        protected void GridViewWesTb_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Pager rows are skipped because their cell layout differs from data and header rows.
            if (e.Row.RowType == DataControlRowType.Pager)
                return;

            // Cells 2 up to the second-to-last are left-aligned, and the last cell keeps its
            // style. With 10 cells, cells 2–8 change and cell 9 does not. At least 7 cells are
            // needed, or the index throws.
            e.Row.Cells[2].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            e.Row.Cells[3].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            e.Row.Cells[4].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            e.Row.Cells[5].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            e.Row.Cells[6].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            for (int i = 7; i < e.Row.Cells.Count - 1; i++)
            {
                e.Row.Cells[i].Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            }
        }

        protected void GridViewWesTb_DataBound(object sender, EventArgs e)
        {
            if (GridViewWesTb.BottomPagerRow == null)
                return;
            
            // Makes the pager visible, which also shows the page-number and page-size lists.
            GridViewWesTb.BottomPagerRow.Visible = true;
            DropDownList ddlistpagerTop = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListGo");

            //populate page number dropdownlist  
            for (int i = 0; i < GridViewWesTb.PageCount; i++)
            {
                int intPageNumber = i + 1;
                ListItem lsttmp = new ListItem(intPageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (i == GridViewWesTb.PageIndex)
                    lsttmp.Selected = true;
                ddlistpagerTop.Items.Add(lsttmp);
            }

            DropDownList pageSizeTop = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListPageSize");
            pageSizeTop.SelectedValue = GridViewWesTb.PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /*=====================================functions are started(関数開始)==========================*/

        private void staffInfoBind(DataTable q)
        {
            // Each direct string cast throws if the column holds DBNull.
            LabelWorkNumber.Text = (string)q.Rows[0]["StaffNum"];
            LabelUserName.Text = (string)q.Rows[0]["DisplayName"];
            LabelDepartment.Text = (string)q.Rows[0]["Department"];
            LabelTel.Text = (string)q.Rows[0]["Tel"];
            LabelMobile.Text = (string)q.Rows[0]["Mobile"];
            LabelEmail.Text = (string)q.Rows[0]["Email"];
        }

        private void dropDownListBind()
        {
            //Template
            DataTable table = new Data().Inquiry("SELECT * FROM [T00-10WG_TaiQueryTemplate] WHERE Enabled=1").Tables[0];
            // The placeholder has an empty value, which getData treats as no template and answers
            // with null.
            DropDownListTemplate.Items.Add(new ListItem("検索条件を選択", ""));
            for (int i = 0; i < table.Rows.Count; i++)
            {
                ListItem li = new ListItem(table.Rows[i]["TemplateName"].ToString(), table.Rows[i]["RowGUID"].ToString());
                DropDownListTemplate.Items.Add(li);
            }
        }

        /// <summary>
        /// Returns null when no template is chosen. Otherwise it loads every enabled template row
        /// with the selected name and builds a temp table named after the selected RowGUID. The
        /// columns are SelectFlag, then RowGUID, then all order-sheet columns. An order matching k
        /// of those conditions appears k times, once per condition's RowGUID.
        /// </summary>
        private static DataTable getData(string templateName, string templateRowGUID, string userSerialNum)
        {
            if (templateRowGUID == "")
                return null;

            DataTable WorkTable;

            //Template
            WorkTable = new Data().Inquiry("SELECT * FROM [T00-10WG_TaiQueryTemplate] WHERE Enabled=1 and TemplateName='" + templateName.Replace("'", "''") + "'").Tables[0];

            // Dropping any existing temp table of this name first keeps the SELECT INTO from
            // failing. TOP 0 copies the column layout with no rows.
            String sql = "IF OBJECT_ID('tempdb..[#" + templateRowGUID + "]') IS NOT NULL DROP TABLE [#" + templateRowGUID
                + "]; SELECT TOP 0 cast(0 as bit) AS SelectFlag, cast(NULL as nvarchar(50)) AS RowGUID, * INTO [#" + templateRowGUID
                + "] FROM [Q00-10WG_OrderSheet全受注]; CREATE INDEX IX_RowGUID ON [#" + templateRowGUID + "] (RowGUID)";

            for (int i = 0; i < WorkTable.Rows.Count; i++)
            {
                // Each template row contributes its own Condition text as the WHERE clause and
                // tags its inserted rows with its RowGUID.
                sql += "; INSERT INTO [#" + templateRowGUID + "] SELECT cast(0 as bit), '" + WorkTable.Rows[i]["RowGUID"] + "', * FROM [Q00-10WG_OrderSheet全受注] WHERE " + WorkTable.Rows[i]["Condition"];
            }

            // Returns every copy of any ID that has at least one copy whose 担当者コード equals the
            // staff number, and then drops the temp table.
            sql += "; SELECT * FROM [#" + templateRowGUID + "] WHERE ID IN (SELECT ID FROM [#" + templateRowGUID
                + "] WHERE 担当者コード = '" + userSerialNum.Replace("'", "''") + "'); DROP TABLE [#" + templateRowGUID + "]";

            DataSet ds = new Data().Inquiry(sql);
            // ds.Tables[0] is the result of the final SELECT.
            return ds.Tables[0];
        }
    }
}
