/*
 * Edits which rights belong to a department, for users whose Position is 1. The first grid lists
 * xwsl_Role rows for the selected tree node, or xwsl_UnRole when no node is selected; the second
 * always lists xwsl_Role rows for "BaiGuo". Each grid's table lives in view state as "Table1" or
 * "Table2", so paging and page-size changes rebind without a new query, while delete and add
 * reload both tables. Deleting removes the checked first-grid rights for the selected node. Adding
 * copies the xwsl_UnRole rows matching the checked second-grid IDs into xwsl_Role under that
 * node's value. Header check-all boxes and pager dropdowns stay in step with the rows.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BridaNix
{
    
    public class Role : Page
    {
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        protected TreeView TreeViewRole;
        protected DropDownList DropDownListQuery1;
        protected TextBox TextBoxQuery1;
        protected Button ButtonQuery1;
        protected Button ButtonDeleteRole;
        protected GridView GridViewRole1;
        protected DropDownList DropDownListQuery2;
        protected TextBox TextBoxQuery2;
        protected Button ButtonQuery2;
        protected Button ButtonAddRole;
        protected GridView GridViewRole2;

        protected void Page_Load(object sender, EventArgs e)
        {
            DataTable table = new Auth().GetValidatedStaffTable();
            // With no validated staff table the position becomes 0, so such requests take the "-1"
            // path as well.
            int position = table == null ? 0 : (int)table.Rows[0]["Position"];
            if (position != 1)
            {
                Response.Write("-1");//Unauthorized login//用户越权登录
                // Ending the response here keeps every later load step and event handler from
                // running.
                Response.End();
            }
            if (IsPostBack)
                return;
            // An empty value makes getTable read xwsl_UnRole instead of the role table.
            ViewState["Table1"] = getTable("");
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
            ViewState["Table2"] = getTable("BaiGuo");
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void TreeViewRole_SelectedNodeChanged(object sender, EventArgs e)
        {
            ViewState["Table1"] = getTable(TreeViewRole.SelectedValue);
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
            ViewState["Table2"] = getTable("BaiGuo");
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void ButtonQuery1_Click(object sender, EventArgs e)
        {
            // The table is queried again first, so each search filters the full set and not the
            // result of an earlier search.
            ViewState["Table1"] = getTable(TreeViewRole.SelectedValue);
            ((DataTable)ViewState["Table1"]).DefaultView.RowFilter = DropDownListQuery1.SelectedValue + " LIKE '" + TextBoxQuery1.Text.Replace("'", "''") + "%'";
            // ToTable copies only the filtered rows, so later paging works on the search result.
            ViewState["Table1"] = ((DataTable)ViewState["Table1"]).DefaultView.ToTable();
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
        }
        protected void ButtonQuery2_Click(object sender, EventArgs e)
        {
            ViewState["Table2"] = getTable("BaiGuo");
            ((DataTable)ViewState["Table2"]).DefaultView.RowFilter = DropDownListQuery2.SelectedValue + " LIKE '" + TextBoxQuery2.Text.Replace("'", "''") + "%'";
            ViewState["Table2"] = ((DataTable)ViewState["Table2"]).DefaultView.ToTable();
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void ButtonDeleteRole_Click(object sender, EventArgs e)
        {
            bool flag = false;
            // Only the rows on the grid's current page are visited, so checked rows on other pages
            // are not seen.
            for (int i = 0; i < GridViewRole1.Rows.Count; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole1.Rows[i].FindControl("CheckBoxSelect1");
                if (checkBox.Checked)
                {
                    flag = true;
                    // DataKeys has the same index as Rows, so this is the ID of the checked row.
                    string rightID = GridViewRole1.DataKeys[i]["ID"].ToString();
                    new Data().Edit("DELETE xwsl_Role WHERE RightID = '" + rightID + "' AND xm = N'" + TreeViewRole.SelectedValue.Replace("'", "''") + "'");
                }
            }
            // With nothing checked the message is shown and neither grid is reloaded.
            if (!flag)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请选择要删除的权限");//Select the rights to delete
                return;
            }
            ViewState["Table1"] = getTable(TreeViewRole.SelectedValue);
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
            ViewState["Table2"] = getTable("BaiGuo");
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void ButtonAddRole_Click(object sender, EventArgs e)
        {
            bool flag = false;
            for (int i = 0; i < GridViewRole2.Rows.Count; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole2.Rows[i].FindControl("CheckBoxSelect2");
                if (checkBox.Checked)
                {
                    flag = true;
                    string rightID = GridViewRole2.DataKeys[i]["ID"].ToString();
                    string department = TreeViewRole.SelectedValue;
                    // No tree node is selected, so the handler stops at the first checked row;
                    // because the department is the same for every row, no insert has run yet.
                    if (department == "")//By default you can not add it to this department//默认不能添加到此部门
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain, "此权限不能添加到当前部门");
                        return;
                    }
                    else
                    {
                        // The insert has no column list, so xwsl_Role receives the department
                        // value first, followed by all of xwsl_UnRole's columns in their order.
                        new Data().Edit("INSERT INTO xwsl_Role SELECT '" + department.Replace("'", "''") + "', * FROM xwsl_UnRole WHERE RightID = " + rightID);
                    }
                }
            }
            // If nothing was checked, neither grid is reloaded.
            if (!flag)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请选择要添加的权限");
                return;
            }
            ViewState["Table1"] = getTable(TreeViewRole.SelectedValue);
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
            ViewState["Table2"] = getTable("BaiGuo");
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        /// <summary>
        /// Returns xwsl_Role rows for the given value ordered by Code, or all of xwsl_UnRole
        /// ordered by Code when the value is empty.
        /// </summary>
        private static DataTable getTable(string xm)
        {
            string queryString = "SELECT * FROM xwsl_Role WHERE xm = '" + xm.Replace("'", "''") + "' ORDER BY Code";
            if (xm == "")
                queryString = "SELECT * FROM xwsl_UnRole ORDER BY Code";
            return new Data().Inquiry(queryString).Tables[0];
        }
        protected void CheckBoxSelectAll1_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the header box's state to each row box on the current page.
            CheckBox checkBoxSelectAll = (CheckBox)GridViewRole1.HeaderRow.FindControl("CheckBoxSelectAll1");
            for (int i = 0; i < GridViewRole1.Rows.Count; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole1.Rows[i].FindControl("CheckBoxSelect1");
                checkBox.Checked = checkBoxSelectAll.Checked;
            }
        }
        protected void CheckBoxSelectAll2_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBoxSelectAll = (CheckBox)GridViewRole2.HeaderRow.FindControl("CheckBoxSelectAll2");
            for (int i = 0; i < GridViewRole2.Rows.Count; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole2.Rows[i].FindControl("CheckBoxSelect2");
                checkBox.Checked = checkBoxSelectAll.Checked;
            }
        }
        protected void CheckBoxSelect1_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBoxSelectAll = (CheckBox)GridViewRole1.HeaderRow.FindControl("CheckBoxSelectAll1");
            // The flag starts true and is ANDed over all rows, so the header box ends up checked
            // only when every row is checked, and also when the page has no rows.
            bool flag = true;
            for (int i = 0; i <= GridViewRole1.Rows.Count - 1; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole1.Rows[i].FindControl("CheckBoxSelect1");
                flag = flag && checkBox.Checked;
            }
            checkBoxSelectAll.Checked = flag;
        }
        protected void CheckBoxSelect2_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBoxSelectAll = (CheckBox)GridViewRole2.HeaderRow.FindControl("CheckBoxSelectAll2");
            bool flag = true;
            for (int i = 0; i <= GridViewRole2.Rows.Count - 1; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewRole2.Rows[i].FindControl("CheckBoxSelect2");
                flag = flag && checkBox.Checked;
            }
            checkBoxSelectAll.Checked = flag;
        }
        protected void GridViewRole1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Page indexes outside 0 to PageCount-1 are ignored and the grid stays where it is.
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewRole1.PageCount)
                return;
            GridViewRole1.PageIndex = e.NewPageIndex;
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
        }
        protected void GridViewRole2_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewRole2.PageCount)
                return;
            GridViewRole2.PageIndex = e.NewPageIndex;
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void DropDownListGo1_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList dropDownListGo = (DropDownList)GridViewRole1.BottomPagerRow.FindControl("DropDownListGo1");
            // The jump list holds pages 1 to PageCount in order, so its zero-based SelectedIndex
            // is the page index: choosing "3" gives index 2.
            GridViewRole1.PageIndex = dropDownListGo.SelectedIndex;
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
        }
        protected void DropDownListGo2_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList dropDownListGo = (DropDownList)GridViewRole2.BottomPagerRow.FindControl("DropDownListGo2");
            GridViewRole2.PageIndex = dropDownListGo.SelectedIndex;
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void DropDownListPageSize1_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList dropDownListPageSize = (DropDownList)GridViewRole1.BottomPagerRow.FindControl("DropDownListPageSize1");
            // The page size is parsed from the dropdown's selected value, then the stored table is
            // bound again.
            GridViewRole1.PageSize = int.Parse(dropDownListPageSize.SelectedValue);
            GridViewRole1.DataSource = ViewState["Table1"];
            GridViewRole1.DataBind();
        }
        protected void DropDownListPageSize2_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList dropDownListPageSize = (DropDownList)GridViewRole2.BottomPagerRow.FindControl("DropDownListPageSize2");
            GridViewRole2.PageSize = int.Parse(dropDownListPageSize.SelectedValue);
            GridViewRole2.DataSource = ViewState["Table2"];
            GridViewRole2.DataBind();
        }
        protected void GridViewRole1_DataBound(object sender, EventArgs e)
        {
            // Returns early when the grid has no bottom pager row, because the controls below are
            // looked up inside it.
            if (GridViewRole1.BottomPagerRow == null)
                return;
            // The pager row is forced visible so the jump and page-size lists appear even when the
            // pager would otherwise be hidden.
            GridViewRole1.BottomPagerRow.Visible = true;
            DropDownList dropDownListGo = (DropDownList)GridViewRole1.BottomPagerRow.FindControl("DropDownListGo1");
            // The jump list is rebuilt on every bind; with PageCount 3 and PageIndex 1 it holds
            // "1", "2" and "3", with "2" selected.
            for (int i = 0; i < GridViewRole1.PageCount; i++)
            {
                ListItem listItem = new ListItem((i + 1).ToString(CultureInfo.InvariantCulture));
                if (i == GridViewRole1.PageIndex)
                    listItem.Selected = true;
                dropDownListGo.Items.Add(listItem);
            }
            DropDownList dropDownListPageSize = (DropDownList)GridViewRole1.BottomPagerRow.FindControl("DropDownListPageSize1");
            // The current page size is shown as selected, so the grid's PageSize must match one of
            // the dropdown's values.
            dropDownListPageSize.SelectedValue = GridViewRole1.PageSize.ToString(CultureInfo.InvariantCulture);
        }
        protected void GridViewRole2_DataBound(object sender, EventArgs e)
        {
            if (GridViewRole2.BottomPagerRow == null)
                return;
            GridViewRole2.BottomPagerRow.Visible = true;
            // Same as the first grid: the jump list for the second grid is filled with 1 to
            // PageCount and the current page is selected.
            DropDownList dropDownListGo = (DropDownList)GridViewRole2.BottomPagerRow.FindControl("DropDownListGo2");
            for (int i = 0; i < GridViewRole2.PageCount; i++)
            {
                ListItem listItem = new ListItem((i + 1).ToString(CultureInfo.InvariantCulture));
                if (i == GridViewRole2.PageIndex)
                    listItem.Selected = true;
                dropDownListGo.Items.Add(listItem);
            }
            DropDownList dropDownListPageSize = (DropDownList)GridViewRole2.BottomPagerRow.FindControl("DropDownListPageSize2");
            dropDownListPageSize.SelectedValue = GridViewRole2.PageSize.ToString(CultureInfo.InvariantCulture);
        }
    }
}
