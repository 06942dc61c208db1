/*
 * Shows the rows of one enquiry table per item group, picked from a tree of groups, and lets the
 * user filter, add, edit, delete and export those rows. Page_Load checks the staff record against
 * the query string, builds the tree from INI_ITEM_GROUP and binds the first child group. The
 * loaded rows are cached in ViewState["DataTableWes_tb"]. Tree selection and the two query buttons
 * reload that cache through Show_GridViewWesTb; add, edit, delete and paging change or rebind it
 * without requerying. Insert, update and the footer sums all follow the group's ITEM_CODE list in
 * SHOW_SEQ order, which must line up with grid cells from index 7 on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BridaNix
{
    public class Mng12 : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        /// <summary>
        /// Each node's Value is a GROUP_NO, appended to "ENQUIRY_DATA_TEMPLATE_" to name the table
        /// to read or write. Each node's Text is a GROUP_CODE, used to look up that group's item
        /// columns in INI_ITEM_DATA.
        /// </summary>
        protected TreeView TreeViewTemplate;
        protected DropDownList DropDownListQuery;
        protected TextBox TextBoxQuery;
        protected Button ButtonQuery1;
        protected HtmlInputText dateTime1;
        protected HtmlInputText dateTime2;
        protected Button ButtonQuery2;
        protected Button ButtonAddWesData;
        protected Button ButtonDelete;
        protected Button ButtonExportWesTb;
        /// <summary>
        /// After GridViewWesTb_RowCreated reorders the cells, cell 2 is STAFF_ID, 3 is
        /// NAME_OF_STAFF, 4 is DEPT_CODE, 5 is GEN_QTY, 6 is TEMP_QTY, and item columns start at
        /// cell 7.
        /// </summary>
        protected GridView GridViewWesTb;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // ViewState["Auth"] keeps the validated staff table for later postbacks. Its first
                // row's CategoryID and DeptCode decide which departments the user can see and
                // edit. If it is null, the page stops here and builds no tree.
                ViewState["Auth"] = new Auth().GetValidatedStaffTable();
                if (ViewState["Auth"] == null)
                    return;
                // The raw query string, minus its leading '?', must equal the first row's
                // CategoryID. For example, a request ending "?2" needs CategoryID 2. On a
                // mismatch, a script opens index.aspx in the top frame and the response ends.
                if (((DataTable)ViewState["Auth"]).Rows[0]["CategoryID"].ToString() != ClientQueryString.TrimStart('?'))
                {
                    Response.Write("<script language='javascript'>window.open('index.aspx','_top');</script>");
                    Response.End();
                }

                // Starting at parent 0 makes the groups whose PARENT_NO is 0 the roots. Their
                // descendants are added recursively.
                LoadTreeView(0, null, new Data().Inquiry(@"
SELECT * FROM BridaNix.dbo.INI_ITEM_GROUP
").Tables[0]);
                // The root itself cannot be selected. If it has no children, the grid is left
                // unbound. Otherwise its first child is selected and that group's rows are cached
                // and bound.
                TreeViewTemplate.Nodes[0].SelectAction = TreeNodeSelectAction.None;
                if (TreeViewTemplate.Nodes[0].ChildNodes.Count == 0)
                    return;
                TreeViewTemplate.Nodes[0].ChildNodes[0].Select();
                ViewState["DataTableWes_tb"] = Show_GridViewWesTb(TreeViewTemplate.SelectedNode.Text, TreeViewTemplate.SelectedValue, (DataTable)ViewState["Auth"]);
                GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
                GridViewWesTb.DataBind();
            }
        }

        protected void TreeViewTemplate_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Changing groups reloads the cache from the database, which also drops any filter
            // applied by the query buttons.
            ViewState["DataTableWes_tb"] = Show_GridViewWesTb(TreeViewTemplate.SelectedNode.Text, TreeViewTemplate.SelectedValue, (DataTable)ViewState["Auth"]);
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonQuery1_Click(object sender, EventArgs e)
        {
            // The cache is reloaded first, so each filter applies to the full group and not to the
            // result of an earlier filter.
            ViewState["DataTableWes_tb"] = Show_GridViewWesTb(TreeViewTemplate.SelectedNode.Text, TreeViewTemplate.SelectedValue, (DataTable)ViewState["Auth"]);
            ((DataTable)ViewState["DataTableWes_tb"]).DefaultView.RowFilter = DropDownListQuery.SelectedValue + " LIKE '%" + SqlText(TextBoxQuery.Text) + "%'";
            // ToTable snapshots only the filtered rows into the cache. Later adds, edits, deletes,
            // paging and footer sums therefore work on the filtered set.
            ViewState["DataTableWes_tb"] = ((DataTable)ViewState["DataTableWes_tb"]).DefaultView.ToTable();
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonQuery2_Click(object sender, EventArgs e)
        {
            // Both months are required. An empty picker shows a message and leaves the grid
            // unchanged.
            if (dateTime1.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "請選擇起始年月");
                return;
            }
            if (dateTime2.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "請選擇截止年月");
                return;
            }
            // The picker values are expected in yyyy-MM form. Characters 0–3 give the year and 5–6
            // the month, so a shorter value makes Substring throw.
            string year1 = dateTime1.Value.Substring(0, 4), month1 = dateTime1.Value.Substring(5, 2), year2 = dateTime2.Value.Substring(0, 4), month2 = dateTime2.Value.Substring(5, 2);
            // The range is inclusive at both ends and can cross year boundaries. A row is kept
            // when its year lies strictly between the bounds, or it shares a bound's year and its
            // month is on the right side of that bound. These are string comparisons, so they
            // order correctly only for fixed-width, zero-padded year and month text.
            ViewState["DataTableWes_tb"] = Show_GridViewWesTb(TreeViewTemplate.SelectedNode.Text, TreeViewTemplate.SelectedValue, (DataTable)ViewState["Auth"]);
            ((DataTable)ViewState["DataTableWes_tb"]).DefaultView.RowFilter = @"
(INQUIRY_YEAR > '" + year1 + @"' OR (INQUIRY_YEAR = '" + year1 + @"' AND INQUIRY_MONTH >= '" + month1 + @"'))
AND (INQUIRY_YEAR < '" + year2 + @"' OR (INQUIRY_YEAR = '" + year2 + @"' AND INQUIRY_MONTH <= '" + month2 + @"'))
";
            ViewState["DataTableWes_tb"] = ((DataTable)ViewState["DataTableWes_tb"]).DefaultView.ToTable();
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonAddWesData_Click(object sender, EventArgs e)
        {
            // A node whose value is "0" cannot take new rows.
            if (TreeViewTemplate.SelectedValue == "0")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "當前樣態下不能進行此操作");
                return;
            }

            // The blank row is added to a copy, so the cached table never holds it. Cancelling or
            // paging rebinds the cache, and the blank row vanishes.
            DataTable dataTable = ((DataTable)ViewState["DataTableWes_tb"]).Copy();
            dataTable.Rows.Add(dataTable.NewRow());
            // The first bind makes PageCount include the extra row. The second bind shows the last
            // page, where that row lands. The third bind renders the row at EditIndex with text
            // boxes, so its cells hold TextBox controls for LinkButtonAddOk_Click.
            GridViewWesTb.DataSource = dataTable;
            GridViewWesTb.DataBind();
            GridViewWesTb.PageIndex = GridViewWesTb.PageCount - 1;
            GridViewWesTb.DataSource = dataTable;
            GridViewWesTb.DataBind();
            int i = GridViewWesTb.Rows.Count - 1;
            GridViewWesTb.EditIndex = i;
            GridViewWesTb.DataSource = dataTable;
            GridViewWesTb.DataBind();

            // On the new row, the add and edit buttons are swapped for confirm and cancel links
            // that lead to LinkButtonAddOk_Click and LinkButtonAddCancel_Click.
            GridViewWesTb.Rows[i].FindControl("ButtonAdd").Visible = false;
            GridViewWesTb.Rows[i].FindControl("ButtonEdit").Visible = false;
            GridViewWesTb.Rows[i].FindControl("LinkButtonAddOk").Visible = true;
            GridViewWesTb.Rows[i].FindControl("LinkButtonAddCancel").Visible = true;
        }

        protected void LinkButtonAddOk_Click(object sender, EventArgs e)
        {
            string ENQUIRY_TEMPLATE = "ENQUIRY_DATA_TEMPLATE_" + TreeViewTemplate.SelectedValue;
            string GROUP_CODE = TreeViewTemplate.SelectedNode.Text;

            DataTable tableMaxId = new Data().Inquiry(@"
            SELECT MAX(INQUIRY_ID) FROM BridaNix.dbo." + ENQUIRY_TEMPLATE).Tables[0];
            // The new INQUIRY_ID is one more than the current maximum. On an empty table, MAX
            // yields NULL, which reads back as an empty string, so the ID starts at 1.
            int INQUIRY_ID = tableMaxId.Rows[0][0].ToString() == "" ? 1 : (int)tableMaxId.Rows[0][0] + 1;

            // EditIndex is the row's position on the current page, which is where
            // ButtonAddWesData_Click put the blank row.
            int i = GridViewWesTb.EditIndex;
            // Each check shows its own message and returns early, leaving the row in edit mode.
            // HasTheStaff must run first because the name and department checks read Rows[0] of
            // the staff lookup.
            string STAFF_ID = ((TextBox)GridViewWesTb.Rows[i].Cells[2].Controls[0]).Text;
            if (!HasTheStaff(STAFF_ID))
                return;
            string NAME_OF_STAFF = ((TextBox)GridViewWesTb.Rows[i].Cells[3].Controls[0]).Text;
            if (!StaffNameIsCorrect(NAME_OF_STAFF, STAFF_ID))
                return;
            string DEPT_CODE = ((TextBox)GridViewWesTb.Rows[i].Cells[4].Controls[0]).Text;
            if (!DeptCodeIsCorrect(DEPT_CODE, STAFF_ID))
                return;
            string ALLOW_DEPT = (string)((DataTable)ViewState["Auth"]).Rows[0]["DeptCode"];
            int CategoryID = (int)((DataTable)ViewState["Auth"]).Rows[0]["CategoryID"];
            DataTable DepartmentEditor = new Data().Inquiry(@"
                SELECT * FROM BridaNix.dbo.INI_DEPT_CATEGORY_REL
                WHERE CATEGORY_ID = '7'   ").Tables[0];
            // Only CategoryID 2 is restricted. Such users may use only departments that
            // Utils.DepartmentIsInEditorDepartment accepts for their DeptCode and the category 7
            // rows of INI_DEPT_CATEGORY_REL. Every other category passes this check.
            if (CategoryID == 2
                && (!(new Utils().DepartmentIsInEditorDepartment(DEPT_CODE, ALLOW_DEPT, DepartmentEditor))))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您沒有權限建立 " + DEPT_CODE + " 部門");
                return;
            }

            // int.Parse throws on empty, non-numeric or out-of-range text. The exception message
            // is shown with a field prefix, and nothing is written.
            int GEN_QTY, TEMP_QTY;
            try
            {
                GEN_QTY = int.Parse(((TextBox)GridViewWesTb.Rows[i].Cells[5].Controls[0]).Text);
            }
            catch (Exception ee)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "F/Qty: " + ee.Message);
                return;
            }
            try
            {
                TEMP_QTY = int.Parse(((TextBox)GridViewWesTb.Rows[i].Cells[6].Controls[0]).Text);
            }
            catch (Exception ee)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "M/Qty: " + ee.Message);
                return;
            }

            // The same query, in the same SHOW_SEQ order, builds the grid columns in
            // Show_GridViewWesTb. Item j therefore sits in cell j + 7.
            string SELECT_質量 = @"
SELECT ITEM_CODE FROM BridaNix.dbo.INI_ITEM_DATA
WHERE ITEM_GROUP = '" + GROUP_CODE + @"'
ORDER BY SHOW_SEQ
";
            DataTable tableMaterial = new Data().Inquiry(SELECT_質量).Tables[0]; //項目管理_data

            // Columns are listed as INQUIRY_ID, STAFF_ID, GEN_QTY, TEMP_QTY, then every item code.
            // The VALUES list below follows the same order: the ID and quantities as numbers,
            // staff and item values as quoted text.
            string INSERT = @"
INSERT INTO BridaNix.dbo." + ENQUIRY_TEMPLATE + @"
(
 INQUIRY_ID
,STAFF_ID
,GEN_QTY
,TEMP_QTY
";
            for (int j = 0; j < tableMaterial.Rows.Count; j++)
            {
                INSERT += @"
," + tableMaterial.Rows[j]["ITEM_CODE"];
            }
            INSERT += @"
)
VALUES
( " + INQUIRY_ID;
            INSERT += @"
,'" + SqlText(STAFF_ID);
            INSERT += @"'
," + GEN_QTY;
            INSERT += @"
," + TEMP_QTY;
            for (int j = 0; j < tableMaterial.Rows.Count; j++)
            {
                INSERT += @"
,'" + SqlText(((TextBox)GridViewWesTb.Rows[i].Cells[j + 7].Controls[0]).Text) + @"'";
            }
            INSERT += @"
)
                ";
            // The database row is written before the cache is touched. If a check above failed,
            // neither is changed.
            new Data().Edit(INSERT);

            // The cache gets a row built from the typed values instead of a re-read. Columns not
            // set here, such as INQUIRY_YEAR and INQUIRY_MONTH, stay empty in the cache until the
            // group is reloaded.
            DataRow dataRow = ((DataTable)ViewState["DataTableWes_tb"]).NewRow();
            dataRow.BeginEdit();
            dataRow["INQUIRY_ID"] = INQUIRY_ID;
            dataRow["STAFF_ID"] = STAFF_ID;
            dataRow["NAME_OF_STAFF"] = NAME_OF_STAFF;
            dataRow["DEPT_CODE"] = DEPT_CODE;
            dataRow["GEN_QTY"] = GEN_QTY;
            dataRow["TEMP_QTY"] = TEMP_QTY;
            for (int j = 0; j < tableMaterial.Rows.Count; j++)
            {
                dataRow[(string)tableMaterial.Rows[j]["ITEM_CODE"]] = ((TextBox)GridViewWesTb.Rows[i].Cells[j + 7].Controls[0]).Text;
            }
            dataRow.EndEdit();
            ((DataTable)ViewState["DataTableWes_tb"]).Rows.Add(dataRow);

            // Binding the cache, which now holds the saved row, replaces the temporary copy that
            // carried the blank row.
            GridViewWesTb.EditIndex = -1;
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void LinkButtonAddCancel_Click(object sender, EventArgs e)
        {
            // The blank row exists only in the copy, so rebinding the cache removes it.
            GridViewWesTb.EditIndex = -1;
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            string ENQUIRY_TEMPLATE = "ENQUIRY_DATA_TEMPLATE_" + TreeViewTemplate.SelectedValue;

            // Only rows on the current page are checked, because GridView.Rows holds just that
            // page. Checked rows with an empty key, such as an unsaved blank row, count as a
            // selection but delete nothing.
            bool atLeastOneRowSelected = false;
            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox CB = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                if (CB.Checked)
                {
                    atLeastOneRowSelected = true;
                    string INQUIRY_ID = GridViewWesTb.DataKeys[i]["INQUIRY_ID"].ToString();
                    if (INQUIRY_ID != "")
                    {
                        // Each deletion hits the database first. The matching cached row is then
                        // found by INQUIRY_ID and removed, so the grid shows the change without
                        // requerying.
                        new Data().Edit(@"
DELETE FROM BridaNix.dbo." + ENQUIRY_TEMPLATE + @"
WHERE INQUIRY_ID = " + INQUIRY_ID);
                        ((DataTable)ViewState["DataTableWes_tb"]).Rows.Remove(((DataTable)ViewState["DataTableWes_tb"]).Select(@"INQUIRY_ID = " + INQUIRY_ID)[0]);
                    }
                }
            }
            // With no checkbox ticked, a message is shown and the grid is not rebound.
            if (!atLeastOneRowSelected)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您沒有選擇要刪除的項目");
                return;
            }
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void ButtonExportWesTb_Click(object sender, EventArgs e)
        {
            bool atLeastOneRowSelected = false;
            // Clone copies only the schema. The checked rows on the current page are then imported
            // from the cache by INQUIRY_ID.
            DataTable dataTable = ((DataTable)ViewState["DataTableWes_tb"]).Clone();
            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox CB = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                if (CB.Checked)
                {
                    atLeastOneRowSelected = true;
                    string INQUIRY_ID = GridViewWesTb.DataKeys[i]["INQUIRY_ID"].ToString();
                    if (INQUIRY_ID != "")
                    {
                        dataTable.ImportRow(((DataTable)ViewState["DataTableWes_tb"]).Select(@"INQUIRY_ID = " + INQUIRY_ID)[0]);
                    }
                }
            }
            if (!atLeastOneRowSelected)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您沒有選擇要匯出的項目");
                return;
            }
            // Column 0, INQUIRY_ID, is dropped before the table goes to DataTable2Excel as
            // WesTb.xlsx.
            dataTable.Columns.RemoveAt(0);
            new Data().DataTable2Excel(dataTable, "WesTb.xlsx");
        }

        protected void GridViewWesTb_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // Editing an existing row only switches it to text boxes. GridViewWesTb_RowUpdating
            // does the saving.
            GridViewWesTb.EditIndex = e.NewEditIndex;
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void GridViewWesTb_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            string ENQUIRY_TEMPLATE = "ENQUIRY_DATA_TEMPLATE_" + TreeViewTemplate.SelectedValue;
            string GROUP_CODE = TreeViewTemplate.SelectedNode.Text;

            // The row's key supplies the ID for the UPDATE and the cache lookup. The typed values
            // come from the row at EditIndex.
            string INQUIRY_ID = GridViewWesTb.DataKeys[e.RowIndex]["INQUIRY_ID"].ToString();

            // The checks and the quantity parsing match LinkButtonAddOk_Click. Any failure returns
            // with the row still in edit mode.
            int i = GridViewWesTb.EditIndex;
            string STAFF_ID = ((TextBox)GridViewWesTb.Rows[i].Cells[2].Controls[0]).Text;
            if (!HasTheStaff(STAFF_ID))
                return;
            string NAME_OF_STAFF = ((TextBox)GridViewWesTb.Rows[i].Cells[3].Controls[0]).Text;
            if (!StaffNameIsCorrect(NAME_OF_STAFF, STAFF_ID))
                return;
            string DEPT_CODE = ((TextBox)GridViewWesTb.Rows[i].Cells[4].Controls[0]).Text;
            if (!DeptCodeIsCorrect(DEPT_CODE, STAFF_ID))
                return;
            string ALLOW_DEPT = (string)((DataTable)ViewState["Auth"]).Rows[0]["DeptCode"];
            int CategoryID = (int)((DataTable)ViewState["Auth"]).Rows[0]["CategoryID"];
            DataTable DepartmentEditor = new Data().Inquiry(@"
                SELECT * FROM BridaNix.dbo.INI_DEPT_CATEGORY_REL
                WHERE CATEGORY_ID = '7'   ").Tables[0];
            if (CategoryID == 2
                && (!(new Utils().DepartmentIsInEditorDepartment(DEPT_CODE, ALLOW_DEPT, DepartmentEditor))))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您沒有權限建立 " + DEPT_CODE + " 部門");
                return;
            }
            int GEN_QTY, TEMP_QTY;
            try
            {
                GEN_QTY = int.Parse(((TextBox)GridViewWesTb.Rows[i].Cells[5].Controls[0]).Text);
            }
            catch (Exception ee)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "F/Qty: " + ee.Message);
                return;
            }
            try
            {
                TEMP_QTY = int.Parse(((TextBox)GridViewWesTb.Rows[i].Cells[6].Controls[0]).Text);
            }
            catch (Exception ee)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "M/Qty: " + ee.Message);
                return;
            }

            string SELECT_質量 = @"
SELECT ITEM_CODE FROM BridaNix.dbo.INI_ITEM_DATA
WHERE ITEM_GROUP = '" + GROUP_CODE + @"'
ORDER BY SHOW_SEQ
";
            DataTable tableMaterial = new Data().Inquiry(SELECT_質量).Tables[0]; //項目管理_data

            // Every item column is rewritten as quoted text. INQUIRY_ID stays unquoted in the
            // WHERE clause because it is the numeric key taken from DataKeys.
            string UPDATE = @"
UPDATE BridaNix.dbo." + ENQUIRY_TEMPLATE + @"
SET
 STAFF_ID = '" + SqlText(STAFF_ID) + "'";
            UPDATE += @"
,GEN_QTY = " + GEN_QTY;
            UPDATE += @"
,TEMP_QTY = " + TEMP_QTY;
            for (int j = 0; j < tableMaterial.Rows.Count; j++)
            {
                UPDATE += @"
," + tableMaterial.Rows[j]["ITEM_CODE"] + " = '" + SqlText(((TextBox)GridViewWesTb.Rows[i].Cells[j + 7].Controls[0]).Text) + @"'";
            }
            UPDATE += @"
WHERE INQUIRY_ID = " + INQUIRY_ID;
            new Data().Edit(UPDATE);

            // The cached row is changed in place, so the grid keeps the row's position without
            // requerying.
            DataRow dataRow = ((DataTable)ViewState["DataTableWes_tb"]).Select(@"INQUIRY_ID = " + INQUIRY_ID)[0];
            dataRow.BeginEdit();
            dataRow["STAFF_ID"] = STAFF_ID;
            dataRow["NAME_OF_STAFF"] = NAME_OF_STAFF;
            dataRow["DEPT_CODE"] = DEPT_CODE;
            dataRow["GEN_QTY"] = GEN_QTY;
            dataRow["TEMP_QTY"] = TEMP_QTY;
            for (int j = 0; j < tableMaterial.Rows.Count; j++)
            {
                dataRow[(string)tableMaterial.Rows[j]["ITEM_CODE"]] = ((TextBox)GridViewWesTb.Rows[i].Cells[j + 7].Controls[0]).Text;
            }
            dataRow.EndEdit();

            GridViewWesTb.EditIndex = -1;
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void GridViewWesTb_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridViewWesTb.EditIndex = -1;
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the header box's state to every row box on the current page only.
            CheckBox CheckBoxSelectAll = (CheckBox)GridViewWesTb.HeaderRow.FindControl("CheckBoxSelectAll");
            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox CB = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                CB.Checked = CheckBoxSelectAll.Checked;
            }
        }

        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox CheckBoxSelectAll = (CheckBox)GridViewWesTb.HeaderRow.FindControl("CheckBoxSelectAll");
            // The header box is ticked only when every row on the page is ticked. A page with no
            // rows leaves it ticked.
            bool allRowSelected = true;
            for (int i = 0; i < GridViewWesTb.Rows.Count; i++)
            {
                CheckBox CB = (CheckBox)GridViewWesTb.Rows[i].FindControl("CheckBoxSelect");
                allRowSelected = allRowSelected && CB.Checked;
            }
            CheckBoxSelectAll.Checked = allRowSelected;
        }

        protected void GridViewWesTb_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            //新增行後不換頁
            int index = GridViewWesTb.EditIndex;
            // A move is ignored when the row in edit mode has an empty key, meaning an unsaved new
            // row, and the target is the last page. Targets outside 0 to PageCount − 1 are also
            // ignored.
            if (index != -1 && index < GridViewWesTb.DataKeys.Count && GridViewWesTb.DataKeys[index]["INQUIRY_ID"].ToString() == "" && e.NewPageIndex == GridViewWesTb.PageCount - 1)
            {
                return;
            }
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewWesTb.PageCount)
            {
                return;
            }
            GridViewWesTb.PageIndex = e.NewPageIndex;

            // Rebinding the cache here drops any unsaved blank row, because that row lived only in
            // the copy.
            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList DropDownListGo = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListGo");
            // The list holds page numbers 1 to PageCount in order, so SelectedIndex equals the
            // zero-based page index.
            GridViewWesTb.PageIndex = DropDownListGo.SelectedIndex;

            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList DropDownListPageSize = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListPageSize");
            // A new page size makes the grid recompute PageCount on the rebind, and
            // GridViewWesTb_DataBound refills the page list.
            GridViewWesTb.PageSize = int.Parse(DropDownListPageSize.SelectedValue);

            GridViewWesTb.DataSource = ViewState["DataTableWes_tb"];
            GridViewWesTb.DataBind();
        }

        protected void GridViewWesTb_RowCreated(object sender, GridViewRowEventArgs e)
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.Pager:
                    {
                        break;
                    }
                default:
                    {
                        // The third cell is moved to the end of the row and the fourth is dropped.
                        // The later cells shift down by two, so the data columns start at index 2.
                        // Pager rows keep their layout.
                        TableCell cell = e.Row.Cells[2];
                        e.Row.Cells.RemoveAt(3);
                        e.Row.Cells.RemoveAt(2);
                        e.Row.Cells.Add(cell);

                        e.Row.Cells[2].Style.Add("text-align", "center");
                        e.Row.Cells[3].Style.Add("text-align", "center");
                        e.Row.Cells[4].Style.Add("text-align", "center");
                        e.Row.Cells[5].Style.Add("text-align", "right");
                        e.Row.Cells[6].Style.Add("text-align", "left");
                        // The loop stops before the last cell, which is the moved one.
                        for (int j = 7; j < e.Row.Cells.Count - 1; j++)
                        {
                            e.Row.Cells[j].Style.Add("text-align", "center");
                        }
                        break;
                    }
            }
        }

        protected void GridViewWesTb_DataBound(object sender, EventArgs e) //产生行以后进行业务
        {
            // There is no bottom pager row when the grid has no pager. Otherwise it is forced
            // visible, so the page list and page-size list stay available even on a single page.
            if (GridViewWesTb.BottomPagerRow == null)
                return;
            GridViewWesTb.BottomPagerRow.Visible = true;
            DropDownList DropDownListGo = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListGo");
            // Adds one entry per page, labelled 1 to PageCount, and selects the entry for
            // PageIndex.
            for (int i = 0; i < GridViewWesTb.PageCount; i++)
            {
                int pageNumber = i + 1;
                ListItem item = new ListItem(pageNumber.ToString(CultureInfo.InvariantCulture));
                if (i == GridViewWesTb.PageIndex)
                {
                    item.Selected = true;
                }
                DropDownListGo.Items.Add(item);
            }
            DropDownList DropDownListPageSize = (DropDownList)GridViewWesTb.BottomPagerRow.FindControl("DropDownListPageSize");
            // PageSize must match one of the list's values, because setting SelectedValue to a
            // value that is not listed throws.
            DropDownListPageSize.SelectedValue = GridViewWesTb.PageSize.ToString(CultureInfo.InvariantCulture);
        }

        protected void GridViewWesTb_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Footer)
            {
                e.Row.Cells[2].Text = "";
                e.Row.Cells[2].Font.Bold = true;

                // Sums cover the whole cached table, including its filters, not just the current
                // page. Each entry's INDEX is the item's position in the full item list, so adding
                // 7 points at that item's grid cell.
                SELECT_質量_SUM[] sELECT_質量_Sums = Show_GridViewWesTbSum(TreeViewTemplate.SelectedNode.Text, (DataTable)ViewState["DataTableWes_tb"]);
                for (int i = 0; i < sELECT_質量_Sums.Length; i++)
                {
                    int currIndex = sELECT_質量_Sums[i].INDEX;
                    // Items whose cached values do not all parse as numbers show a fixed label
                    // instead of a sum.
                    e.Row.Cells[currIndex + 7].Text = sELECT_質量_Sums[i].IS_NUMERIC ? sELECT_質量_Sums[i].SUM.ToString(CultureInfo.InvariantCulture) : "非數值欄";
                }
            }
            // Alternating rows in edit mode carry both flags, so both states are checked before
            // the text boxes are sized.
            if (e.Row.RowState == (DataControlRowState.Alternate | DataControlRowState.Edit) || e.Row.RowState == DataControlRowState.Edit)
            {
                ((TextBox)e.Row.Cells[2].Controls[0]).Width = Unit.Pixel(50);
                ((TextBox)e.Row.Cells[3].Controls[0]).Width = Unit.Pixel(50);
                ((TextBox)e.Row.Cells[4].Controls[0]).Width = Unit.Pixel(50);
                ((TextBox)e.Row.Cells[5].Controls[0]).Width = Unit.Pixel(40);
                ((TextBox)e.Row.Cells[6].Controls[0]).Width = Unit.Pixel(20);
                for (int j = 7; j < e.Row.Cells.Count - 1; j++)
                {
                    ((TextBox)e.Row.Cells[j].Controls[0]).Width = Unit.Pixel(50);
                }
            }
        }

        private void LoadTreeView(int parent, TreeNode treeNode, DataTable templateType)
        {
            DataView dataView = new DataView(templateType);
            // Only rows whose PARENT_NO equals the given parent are added at this level. For
            // example, GROUP_NO 1 with parent 0 becomes a root, and GROUP_NO 2 with parent 1 is
            // added under it in the recursive call.
            dataView.RowFilter = "PARENT_NO=" + parent;
            foreach (DataRowView row in dataView)
            {
                TreeNode childNode = new TreeNode
                {
                    Text = row["GROUP_CODE"].ToString(),
                    Value = row["GROUP_NO"].ToString()
                };
                // A null treeNode means the top level, so nodes are added to the tree itself.
                if (treeNode == null)
                    TreeViewTemplate.Nodes.Add(childNode);
                else
                    treeNode.ChildNodes.Add(childNode);
                LoadTreeView(int.Parse(row["GROUP_NO"].ToString()), childNode, templateType);
            }
        }

        /// <summary>
        /// Builds the grid's query for one group. It takes ID, staff, name and department from
        /// INI_STAFF_DATA through a LEFT JOIN, then the two quantities and one column per item in
        /// SHOW_SEQ order. It ends with year, month and the last updater. Null item values become
        /// '0'.
        /// </summary>
        private static DataTable Show_GridViewWesTb(string GROUP_CODE, string TEMPLATE, DataTable Auth)
        {
            DataTable SELECT_質量 = new Data().Inquiry(@"
SELECT ITEM_CODE FROM BridaNix.dbo.INI_ITEM_DATA
WHERE ITEM_GROUP = '" + GROUP_CODE + @"'
ORDER BY SHOW_SEQ
").Tables[0];
            string SELECT = @"
SELECT ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".INQUIRY_ID
,ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".STAFF_ID
,INI_STAFF_DATA.STAFF_NAME AS NAME_OF_STAFF
,INI_STAFF_DATA.DEPT_CODE
,ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".GEN_QTY
,ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".TEMP_QTY";

            for (int i = 0; i < SELECT_質量.Rows.Count; i++)
            {
                SELECT += @"
,ISNULL(ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + "." + SELECT_質量.Rows[i]["ITEM_CODE"] + ", '0') AS " + SELECT_質量.Rows[i]["ITEM_CODE"];
            }
            SELECT += @"
,INQUIRY_YEAR,INQUIRY_MONTH, ENQUIRY_LAST_UPDATER AS __D
FROM BridaNix.dbo.ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @"
LEFT JOIN BridaNix.dbo.INI_STAFF_DATA ON INI_STAFF_DATA.STAFF_ID = ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".STAFF_ID";

            // Users with CategoryID 2 see only rows whose DEPT_CODE is in the list from
            // Utils.GetDepartmentList. Because the filter is on the joined column, it also drops
            // rows whose staff has no INI_STAFF_DATA match.
            int CategoryID = (int)Auth.Rows[0]["CategoryID"];
            if (CategoryID == 2)
            {
                string ALLOW_DEPT = (string)Auth.Rows[0]["DeptCode"];
                DataTable DepartmentEditor = new Data().Inquiry(@"
                SELECT * FROM BridaNix.dbo.INI_DEPT_CATEGORY_REL
                WHERE CATEGORY_ID = '7'   ").Tables[0];
                List<string> ls = new Utils().GetDepartmentList(ALLOW_DEPT, DepartmentEditor);
                SELECT += @"
WHERE DEPT_CODE IN (";
                // Every entry but the last is followed by a comma, so the list ["D1", "D2"]
                // becomes IN ('D1', 'D2').
                for (int i = 0; i < ls.Count - 1; i++)
                    SELECT += "'" + ls[i] + @"', ";
                SELECT += "'" + ls[ls.Count - 1] + @"')";
            }

            SELECT += @"
ORDER BY ENQUIRY_DATA_TEMPLATE_" + TEMPLATE + @".INQUIRY_ID
";

            return new Data().Inquiry(SELECT).Tables[0];
        }

        // TableWes_tb：表格所顯示的資料（使用者可看的部門，查詢之後）
        private static SELECT_質量_SUM[] Show_GridViewWesTbSum(string GROUP_CODE, DataTable TableWes_tb)
        {
            DataTable table_質量 = new Data().Inquiry(@"
SELECT ITEM_CODE, ITEM_TYPE FROM BridaNix.dbo.INI_ITEM_DATA
WHERE ITEM_GROUP = '" + GROUP_CODE + @"'
ORDER BY SHOW_SEQ
").Tables[0];
            // The array has one slot per item whose type is not Text. Each slot's INDEX records
            // the item's position in the full list. With items A (number), B (Text), C (number),
            // the slots get INDEX 0 and 2.
            SELECT_質量_SUM[] new_data = new SELECT_質量_SUM[table_質量.Select(" ITEM_TYPE<> 'Text'").Length];

            int index1 = 0, index2 = 0;
            for (index2 = 0; index2 < table_質量.Rows.Count; index2++)
            {
                if (table_質量.Rows[index2]["ITEM_TYPE"].ToString() == "Text")
                    continue;
                new_data[index1].IS_NUMERIC = true;
                string itemCode = table_質量.Rows[index2]["ITEM_CODE"].ToString();
                // Values are summed as float. The first value that fails TryParse, including an
                // empty one, marks the item non-numeric and stops its loop. With no rows, an item
                // stays numeric with SUM 0.
                for (int j = 0; j < TableWes_tb.Rows.Count; j++)
                {
                    float value;
                    if (!float.TryParse(TableWes_tb.Rows[j][itemCode].ToString(), out value))
                    {
                        new_data[index1].IS_NUMERIC = false;
                        break;
                    }
                    new_data[index1].SUM += value;
                }
                new_data[index1++].INDEX = index2;
            }
            return new_data;
        }

        private bool HasTheStaff(string STAFF_ID)
        {
            // Exactly one staff row must match. No match and duplicate IDs both fail with the same
            // message.
            if (new Data().Inquiry(@"SELECT * FROM BridaNix.dbo.INI_STAFF_DATA WHERE STAFF_ID = '" + SqlText(STAFF_ID) + @"'").Tables[0].Rows.Count != 1)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "系統中不存在該員工號");
                return false;
            }
            return true;
        }

        private bool StaffNameIsCorrect(string NAME_OF_STAFF, string STAFF_ID)
        {
            // Rows[0] exists only because HasTheStaff ran first. The name must match the stored
            // STAFF_NAME exactly, case and spacing included.
            string TRUE_NAME_OF_STAFF = new Data().Inquiry(@"SELECT STAFF_NAME FROM BridaNix.dbo.INI_STAFF_DATA WHERE STAFF_ID = '" + SqlText(STAFF_ID) + @"'").Tables[0].Rows[0]["STAFF_NAME"].ToString();
            if (NAME_OF_STAFF == TRUE_NAME_OF_STAFF)
                return true;
            new Utils().WebMessageBox2(UpdatePanelMain, @"員工姓名不一致，系統裡的姓名是" + TRUE_NAME_OF_STAFF + @"。");
            return false;
        }

        private bool DeptCodeIsCorrect(string DEPT_CODE, string STAFF_ID)
        {
            // Like the name check, this requires an exact match with the staff's stored DEPT_CODE
            // and relies on HasTheStaff having run first.
            string TRUE_DEPT_CODE = new Data().Inquiry(@"SELECT DEPT_CODE FROM BridaNix.dbo.INI_STAFF_DATA WHERE STAFF_ID = '" + SqlText(STAFF_ID) + @"'").Tables[0].Rows[0]["DEPT_CODE"].ToString();
            if (DEPT_CODE == TRUE_DEPT_CODE)
                return true;
            new Utils().WebMessageBox2(UpdatePanelMain, @"部門編碼不一致，系統裡的部門編碼是" + TRUE_DEPT_CODE + @"。");
            return false;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '…' literal in SQL or in a
        /// RowFilter expression, so a'b becomes a''b. A null value is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// One footer entry per non-Text item. SUM is the running total, INDEX is the item's
        /// position in the SHOW_SEQ list, and IS_NUMERIC is false once any value fails to parse.
        /// </summary>
        private struct SELECT_質量_SUM
        {
            public float SUM;
            public int INDEX;
            public bool IS_NUMERIC;
        }
    }
}
