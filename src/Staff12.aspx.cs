/*
 * Runs a staff-management page where a department tree decides which staff rows the GridView
 * shows. Buttons on the page add, edit, soft-delete, query, import and export staff, and add,
 * rename, delete and reorder departments. Each handler reads the Staff and StaffDepartment tables
 * through Data and writes changes as SQL text whose string values pass through SqlText. It then
 * applies the same change to the DataTable cached in ViewState["StaffTableInDepartment"], which
 * every rebind uses as its data source. The signed-in user's row, cached by Page_Load in
 * ViewState["ValidatedStaffTable"], supplies the level isvalidated and the user's department, and
 * level 2 users are limited by Utils checks against that department.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

#endregion

namespace BridaNix
{
    /// <summary>
    /// The page's working state lives in three ViewState entries: ValidatedStaffTable (row 0 is the
    /// signed-in user with sdid, department and isvalidated), StaffTableInDepartment (the rows
    /// bound to GridViewStaff) and SelectedNodeText (the last department the user was allowed to
    /// view). Handlers read these entries on postbacks, so the first-request branch of Page_Load
    /// must have filled them.
    /// </summary>
    public class Staff12 : System.Web.UI.Page
    {

        #region Fields

        /// <summary>
        /// Controls here are bound by ID from the page markup; each modal panel pairs an input with
        /// a message block, an icon and a tips element, which the OK_NotExist checks and the add
        /// and edit handlers fill.
        /// </summary>
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        protected TreeView TreeViewDepartment;
        protected LinkButton LinkButtonAddRootNode;
        protected LinkButton LinkButtonAddChildNode;
        protected LinkButton LinkButtonEditNode;
        protected LinkButton LinkButtonDeleteNode;
        protected LinkButton LinkButtonUpNode;
        protected LinkButton LinkButtonDownNode;
        protected DropDownList DropDownListQuery;
        protected TextBox TextBoxQuery;
        protected Button ButtonQuery;
        protected Button ButtonAddStaff;
        protected Button ButtonDelete;
        protected Button ButtonImportStaff;
        protected Button ButtonExportStaff;
        protected GridView GridViewStaff;
        protected Panel PanelAddRootNodeModal;
        protected UpdatePanel UpdatePanelAddRootNode1;
        protected HtmlInputText textRootNode;
        protected HtmlGenericControl addRootNodeMessage;
        protected HtmlImage addRootNodeCheck;
        protected HtmlGenericControl addRootNodeTips;
        protected UpdatePanel UpdatePanelAddRootNode2;
        protected Button ButtonAddRootNodeOk;
        protected Panel PanelAddChildNodeModal;
        protected UpdatePanel UpdatePanelAddChildNode1;
        protected HtmlInputText textChildNode;
        protected HtmlGenericControl addChildNodeMessage;
        protected HtmlImage addChildNodeCheck;
        protected HtmlGenericControl addChildNodeTips;
        protected UpdatePanel UpdatePanelAddChildNode2;
        protected Button ButtonAddChildNodeOk;
        protected Panel PanelEditNodeModal;
        protected UpdatePanel UpdatePanelEditNode1;
        protected HtmlInputText textEditNode;
        protected HtmlGenericControl editNodeMessage;
        protected HtmlImage editNodeCheck;
        protected HtmlGenericControl editNodeTips;
        protected UpdatePanel UpdatePanelEditNode2;
        protected Button ButtonEditNodeOk;
        protected Panel PanelImportStaffModal;
        protected UpdatePanel UpdatePanelImportStaff1;
        /// <summary>
        /// Read only by ButtonImportStaffOk_Click, which saves the posted file before parsing it.
        /// </summary>
        protected FileUpload FileUploadStaff;
        protected UpdatePanel UpdatePanelImportStaff2;
        protected Button ButtonImportStaffOk;

        #endregion Fields

        #region Methods

        /// <summary>
        /// All work happens on the first request only; later postbacks rely on the ViewState
        /// entries filled in this branch rather than reloading them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Auth supplies the signed-in user's row; when it returns null, loading stops here
                // with an empty tree and grid, and later handlers assume this entry is set.
                ViewState["ValidatedStaffTable"] = new Auth().GetValidatedStaffTable();

                if (ViewState["ValidatedStaffTable"] == null) { return; }

                // isvalidated is read as text here so it can be compared with the raw query string
                // without its leading question mark; elsewhere the same column is cast to int, so
                // it holds an integer level such as 1 or 2.
                string utype = ((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"].ToString();

                // 当用户直接通过浏览器地址栏访问页面时
                if (utype != ClientQueryString.TrimStart('?'))
                {
                    // Response.Write only adds the script to the output; the rest of Page_Load
                    // still runs, so the tree and grid are built for this response as well.
                    Response.Write("<script language='javascript'>window.parent.location.href='index.aspx';</script>");
                }

                // Builds the whole department tree, starting from the rows with parentid 0; the
                // Nodes[0] selection and node lookups below need the tree filled first.
                LoadTreeView(0, null, new Data().Inquiry("select * from StaffDepartment;").
                                                  Tables[0]);

                string department;

                // 对树控件进行定位选择
                if (utype == "1")
                {
                    // Level 1 starts on the first root department.
                    TreeViewDepartment.Nodes[0].Select();
                } else
                {
                    department =
                      (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];

                    // Other levels start on the node whose text equals their own department and
                    // cannot add root departments; FindNodeByNodeText matches by text, so
                    // department names act as keys throughout this page.
                    new Utils().FindNodeByNodeText(department, TreeViewDepartment.Nodes).Select();

                    LinkButtonAddRootNode.OnClientClick = "";
                    LinkButtonAddRootNode.Enabled = false;
                }

                // Remembered so TreeViewDepartment_SelectedNodeChanged can restore this node if a
                // later selection is refused.
                ViewState["SelectedNodeText"] = TreeViewDepartment.SelectedNode.Text;


                DataTable staffTable = new Data().Inquiry("select * from Staff;").Tables[0];
                DataTable staffDepartmentTable = new Data().Inquiry("select * from StaffDepartment;").Tables[0];


                // CalcDataSource narrows all staff rows to the departments GetDepartmentList
                // returns for the selected name; the result is cached because paging, editing and
                // the checkbox actions all rebind from it without reloading.
                ViewState["StaffTableInDepartment"] = CalcDataSource(TreeViewDepartment.SelectedNode.Text,
                                                                     staffTable,
                                                                     staffDepartmentTable);

                GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
                GridViewStaff.DataBind();
            }
        }

        /// <summary>
        /// Level 2 users may only view departments that DepartmentIsInEditorDepartment accepts for
        /// their own department; on refusal a message is shown, the last allowed node is reselected
        /// from SelectedNodeText, and the grid keeps its old rows.
        /// </summary>
        protected void TreeViewDepartment_SelectedNodeChanged(object sender, EventArgs e)
        {
            string department =
                (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];

            int utype =
                (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            DataTable staffDepartmentTable = new Data().Inquiry("select * from StaffDepartment;").Tables[0];

            if (utype == 2 && !new Utils().DepartmentIsInEditorDepartment(TreeViewDepartment.SelectedNode.Text,
                                                                         department,
                                                                         staffDepartmentTable))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有权限浏览该部门下的员工数据。");

                new Utils().FindNodeByNodeText((string)ViewState["SelectedNodeText"],
                                               TreeViewDepartment.Nodes).Select();

                return;
            }

            // Staff rows are reloaded on every selection, so the cache reflects database changes
            // made since the previous load.
            DataTable staffTable = new Data().Inquiry("select * from Staff;").Tables[0];

            ViewState["StaffTableInDepartment"] = CalcDataSource(TreeViewDepartment.SelectedNode.Text,
                                                                 staffTable,
                                                                 staffDepartmentTable);

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();

            // Updated only after the permission check passes, so a refused click never becomes the
            // node restored next time.
            ViewState["SelectedNodeText"] = TreeViewDepartment.SelectedNode.Text;
        }

        /// <summary>
        /// Always starts from a fresh department-scoped table, so consecutive queries do not narrow
        /// each other; the search covers only the selected node's departments.
        /// </summary>
        protected void ButtonQuery_Click(object sender, EventArgs e)
        {
            ViewState["StaffTableInDepartment"] = CalcDataSource(TreeViewDepartment.SelectedNode.Text,
                                                                 new Data().Inquiry("select * from Staff;").Tables[0],
                                                                 new Data().Inquiry("select * from StaffDepartment;").Tables[0]);

            ((DataTable)ViewState["StaffTableInDepartment"]).DefaultView.RowFilter =
                            DropDownListQuery.SelectedValue + " like '%" + SqlText(TextBoxQuery.Text) + "%'";

            // The filter is a DataView expression of the form column like '%text%': with the field
            // list on name and the text Li it becomes name like '%Li%'. ToTable copies just the
            // matching rows, so the cache, later Select calls and paging all see the filtered set.
            ViewState["StaffTableInDepartment"] = ((DataTable)ViewState["StaffTableInDepartment"]).DefaultView.ToTable();

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// The blank row is added to a copy of the cache, so cancelling or any later rebind from
        /// ViewState drops it without cleanup.
        /// </summary>
        protected void ButtonAddStaff_Click(object sender, EventArgs e)
        {
            DataTable dt = ((DataTable)ViewState["StaffTableInDepartment"]).Copy();

            dt.Rows.Add(dt.NewRow());

            GridViewStaff.DataSource = dt;
            GridViewStaff.DataBind();

            // The first bind with the extra row recomputes PageCount; only then can the grid jump
            // to the last page, where the blank row lands because it was appended last.
            GridViewStaff.PageIndex = GridViewStaff.PageCount - 1;

            GridViewStaff.DataSource = dt;
            GridViewStaff.DataBind();

            // After the second bind the last visible row is the blank one; the third bind renders
            // it in edit mode at that index.
            int index = GridViewStaff.Rows.Count - 1;
            GridViewStaff.EditIndex = index;

            GridViewStaff.DataSource = dt;
            GridViewStaff.DataBind();

            // Cell 9 holds the row's command links; the blank row swaps Edit and Delete for the
            // add confirm and cancel links. Its DataKeys sdid is empty, which the delete, export,
            // paging and row-binding code use to recognise it.
            GridViewStaff.Rows[index].Cells[9].FindControl("LinkButtonEdit").Visible = false;
            GridViewStaff.Rows[index].Cells[9].FindControl("LinkButtonDelete").Visible = false;
            GridViewStaff.Rows[index].Cells[9].FindControl("LinkButtonAddOk").Visible = true;
            GridViewStaff.Rows[index].Cells[9].FindControl("LinkButtonAddCancel").Visible = true;
        }

        /// <summary>
        /// Inserts the row being edited as a new staff member, then appends the same values to the
        /// cache so the grid shows it without a reload.
        /// </summary>
        protected void LinkButtonAddOk_Click(object sender, EventArgs e)
        {
            DataTable dt = new Data().Inquiry("Select MAX(sdid) From Staff;").Tables[0];

            // MAX(sdid) comes back as DBNull on an empty table, whose text is empty, giving id 1;
            // otherwise the id is the maximum plus one, e.g. 41 becomes 42.
            int idx = dt.Rows[0][0].ToString() == "" ? 1 : ((int)dt.Rows[0][0]) + 1;

            int rowIndex = GridViewStaff.EditIndex;

            // Cell layout of an edit row: 2 name, 3 title, 4 department list, 5 office place, 6
            // telephone, 7 mobile, 8 sign box. Each check shows its own message and returns,
            // leaving the row in edit mode.
            string name = ((TextBox)GridViewStaff.Rows[rowIndex].Cells[2].Controls[0]).Text;
            if (!OK_ExistName(name)) { return; }

            string telephone = ((TextBox)GridViewStaff.Rows[rowIndex].Cells[6].Controls[0]).Text;
            if (!OK_ExistTelephone(telephone)) { return; }

            string mobile = ((TextBox)GridViewStaff.Rows[rowIndex].Cells[7].Controls[0]).Text;
            if (!OK_ExistMobile(mobile)) { return; }

            // Values are positional, so their order must match the Staff columns: sdid, name,
            // title, department, officeplace, telephone, mobile, sign, isvalidated; every text
            // value passes through SqlText first.
            string sqlstr = "insert Into Staff ";
            sqlstr += "Values(" + idx;
            sqlstr += ",'" + SqlText(name) + "'";
            sqlstr += ",'" + SqlText(((TextBox)GridViewStaff.Rows[rowIndex].Cells[3].Controls[0]).Text)  + "'";
            sqlstr += ",'" + SqlText(((DropDownList)GridViewStaff.Rows[rowIndex].Cells[4].FindControl("DropDownListDepartment")).SelectedItem.Text) + "'";
            sqlstr += ",'" + SqlText(((TextBox)GridViewStaff.Rows[rowIndex].Cells[5].Controls[0]).Text) + "'";
            sqlstr += ",'" + SqlText(telephone) + "'";
            sqlstr += ",'" + SqlText(mobile) + "'";
            sqlstr += ",'" + SqlText(new Utils().GetSign(((TextBox)GridViewStaff.Rows[rowIndex].Cells[8].FindControl("TextBoxSign")).Text)) + "'";
            // New rows always get isvalidated 4, the same value the import path writes.
            sqlstr += ",4);";

            new Data().Edit(sqlstr);

            // NewRow takes the cache's schema, so the column names set below must exist in the
            // Staff table loaded by select *.
            DataRow dr = ((DataTable)ViewState["StaffTableInDepartment"]).NewRow();

            dr.BeginEdit();
            dr["sdid"] = idx;
            dr["name"] = name;
            dr["title"] = ((TextBox)GridViewStaff.Rows[rowIndex].Cells[3].Controls[0]).Text;
            dr["department"] = ((DropDownList)GridViewStaff.Rows[rowIndex].Cells[4].FindControl("DropDownListDepartment")).SelectedItem.Text;
            dr["officeplace"] = ((TextBox)GridViewStaff.Rows[rowIndex].Cells[5].Controls[0]).Text;
            dr["telephone"] = telephone;
            dr["mobile"] = mobile;
            dr["sign"] = new Utils().GetSign(((TextBox)GridViewStaff.Rows[rowIndex].Cells[8].FindControl("TextBoxSign")).Text);
            dr["isvalidated"] = 4;
            dr.EndEdit();

            ((DataTable)ViewState["StaffTableInDepartment"]).Rows.Add(dr);

            // EditIndex -1 leaves edit mode; binding to the cache replaces the copy that held the
            // blank row.
            GridViewStaff.EditIndex = -1;
            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// The blank row only exists in the copy bound by ButtonAddStaff_Click, so rebinding the
        /// cache is enough to discard it.
        /// </summary>
        protected void LinkButtonAddCancel_Click(object sender, EventArgs e)
        {
            GridViewStaff.EditIndex = -1;
            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// Soft-deletes the checked staff on the current page by setting isvalidated to 5 and
        /// removing them from the cache; LinkButtonDeleteNode_Click ignores rows with isvalidated 5
        /// when counting remaining staff.
        /// </summary>
        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            bool selected = false;

            // Rows and DataKeys share indexes for the rows on the current page, so only visible
            // checked rows are handled.
            for (int i = 0; i < GridViewStaff.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridViewStaff.Rows[i].FindControl("CheckBoxSelect");

                if (cb.Checked)
                {
                    selected = true;

                    string sdid = GridViewStaff.DataKeys[i]["sdid"].ToString();

                    // The blank add row has no sdid and is skipped, yet it still counts as a
                    // selection for the check below.
                    if (sdid == "")
                    {
                        continue;
                    }

                    // The staff row with sdid 1 is never deleted; checking it is passed over
                    // without a message.
                    if (sdid != "1")
                    {
                        new Data().Edit("Update Staff Set isvalidated=5 where sdid=" + sdid + ";");

                        ((DataTable)ViewState["StaffTableInDepartment"]).Rows.
                            Remove(((DataTable)ViewState["StaffTableInDepartment"]).Select("sdid=" + sdid)[0]);
                    }

                }
            }


            // When no box was checked nothing is rebound, so the grid keeps its current state.
            if (!selected)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请至少选择一项。");
                return;
            }


            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// Import flow: save the upload under ~/UploadedFiles, read its first table, upsert each
        /// row through InsertStaffOrUpdateStaff, report per-row failures, rebind from the cache,
        /// then delete the saved file.
        /// </summary>
        protected void ButtonImportStaffOk_Click(object sender, EventArgs e)
        {
            if (FileUploadStaff.HasFile)
            {
                // The file keeps its client name; an existing file of that name is removed first
                // so SaveAs writes a fresh copy.
                string serverPath = Server.MapPath("~/UploadedFiles/" + FileUploadStaff.FileName);

                if (System.IO.File.Exists(serverPath))
                {
                    System.IO.File.Delete(serverPath);
                }

                FileUploadStaff.SaveAs(serverPath);

                try
                {
                    // Only the first table of the workbook is imported. Any exception while
                    // reading or writing is caught below and its message shown, and in that case
                    // the grid is not rebound.
                    DataTable dtimport = new Data().Excel2DataSet(serverPath).Tables[0];

                    DataTable dt = new Data().Inquiry("Select MAX(sdid) From Staff;").Tables[0];

                    // Same MAX plus one rule as adding a single row; the id goes to each row and
                    // advances after every successful row, whether that row was inserted or
                    // updated.
                    int idx = dt.Rows[0][0].ToString() == "" ? 1 : ((int)dt.Rows[0][0]) + 1;

                    string strMessage = "";
                    // allIsRight flips on any failure and noneIsRight on any success; with zero
                    // data rows both stay true and the success message reports 0 rows.
                    Boolean allIsRight = true;
                    Boolean noneIsRight = true;

                    for (int i = 0; i < dtimport.Rows.Count; i++)
                    {
                        string message;

                        if (InsertStaffOrUpdateStaff(dtimport.Rows[i], idx, out message))
                        {
                            idx++;
                            noneIsRight = false;
                        }
                        else
                        {
                            allIsRight = false;

                            // Rows are reported 1-based: a failure at index 2 adds 第3行 with the
                            // reason in parentheses after a line break.
                            strMessage += "</br>" + "第" + (i + 1) + "行(" + message + ")";
                        }
                    }


                    // Three outcomes choose the message: all rows succeeded, none did, or a mix;
                    // the last two append the list of failed rows.
                    if (allIsRight)
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain,
                            "成功导入" + dtimport.Rows.Count + "行员工数据记录。");
                    }
                    else if (noneIsRight)
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain,
                              "数据有误，未导入任何员工数据记录如下。<br/>"  + strMessage);
                    }
                    else
                    {
                        new Utils().WebMessageBox2(UpdatePanelMain,
                             "数据部分有误，导入的员工数据记录如下。<br/>" + strMessage);
                    }

                    // Inserts and updates already touched the cache, so rebinding shows them
                    // without reloading.
                    GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
                    GridViewStaff.DataBind();
                }
                catch (Exception err)
                {
                    new Utils().WebMessageBox2(UpdatePanelMain, err.Message);
                }

                // Reached after both the success path and a caught exception, so the saved copy is
                // removed in either case.
                System.IO.File.Delete(serverPath);
            }
            else
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请选择文件。");
            }
        }

        /// <summary>
        /// Validates one imported row and writes it: returns false with a reason in message, or
        /// true with message null. Sheet columns are looked up by header text, so a missing header
        /// throws, which ends the whole import in the caller's catch.
        /// </summary>
        private Boolean InsertStaffOrUpdateStaff(DataRow dr, int idx, out string message)
        {
            //不管是插入员工或者是编辑员工数据，姓名不能为空：
            string name = dr["姓名"].ToString();

            if (name == "")
            {
                message = "姓名不能为空。";
                return false;
            }

            //不管是插入员工或者是编辑员工数据，部门必须存在：
            string department = dr["部门"].ToString();

            // The department must exist by exact name in StaffDepartment before the permission or
            // staff checks run.
            string strSql = "Select * from StaffDepartment where name='" + SqlText(department) + "'";

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                message = department + "不存在。";

                return false;
            }


            //编辑员工数据时还要与当前用户具体的操作权限相结合来操作：
            string department1 =
                (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];

            int utype =
                (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            DataTable staffDepartmentTable =
                 new Data().Inquiry("select * from StaffDepartment;").Tables[0];

            // Level 2 users may only write staff into departments that
            // DepartmentIsInEditorDepartment accepts relative to their own department.
            if (utype == 2 && !new Utils().DepartmentIsInEditorDepartment(department,
                                                                         department1,
                                                                         staffDepartmentTable))
            {
                message = "您没有权限对" + department + "下面的员工数据进行编辑。";

                return false;
            }


            //姓名已存在时编辑该员工数据，否则插入员工：
            string strSql1 = "Select * from Staff where name='" + SqlText(name) + "'";

            // Exactly one staff row with this name means update; zero or several means insert with
            // the passed id. The name is the match key, which OK_ExistName keeps unique for manual
            // adds.
            if (new Data().Inquiry(strSql1).Tables[0].Rows.Count == 1)
            {
                string sqlstr = "Update Staff Set ";
                sqlstr += "title='" + SqlText(dr["职位"]) + "'";
                sqlstr += ",department='" + SqlText(department) + "'";
                sqlstr += ",officeplace='" + SqlText(dr["办公地点"]) + "'";
                sqlstr += ",telephone='" + SqlText(dr["座机"]) + "'";
                sqlstr += ",mobile='" + SqlText(dr["mobile"]) + "'";
                sqlstr += ",sign='" + SqlText(new Utils().GetSign(dr["签名档"].ToString())) + "'";
                // Every imported field is written and isvalidated reset to 4; sdid and name stay
                // as they are.
                sqlstr += ",isvalidated=4";
                sqlstr += " where name='" + SqlText(name) + "'";

                new Data().Edit(sqlstr);

                // 该员工不在当前部门的列表中时，列表无需更新
                foreach (DataRow dr2 in ((DataTable)ViewState["StaffTableInDepartment"]).
                    Select("name='" + SqlText(name) + "'"))
                {
                    // Mirrors the SQL update field by field, so the grid matches the database
                    // without reloading.
                    dr2.BeginEdit();
                    dr2["title"] = dr["职位"];
                    dr2["department"] = department;
                    dr2["officeplace"] = dr["办公地点"];
                    dr2["telephone"] = dr["座机"];
                    dr2["mobile"] = dr["mobile"];
                    dr2["sign"] = new Utils().GetSign(dr["签名档"].ToString());
                    dr2["isvalidated"] = 4;
                    dr2.EndEdit();
                }
            }
            else
            {
                // Positional insert in the same column order as LinkButtonAddOk_Click.
                string sqlstr = "insert Into Staff ";
                sqlstr += "Values(" + idx;
                sqlstr += ",'" + SqlText(name)  + "'";
                sqlstr += ",'" + SqlText(dr["职位"]) + "'";
                sqlstr += ",'" + SqlText(department) + "'";
                sqlstr += ",'" + SqlText(dr["办公地点"]) + "'";
                sqlstr += ",'" + SqlText(dr["座机"]) + "'";
                sqlstr += ",'" + SqlText(dr["mobile"]) + "'";
                sqlstr += ",'" + SqlText(new Utils().GetSign(dr["签名档"].ToString())) + "'";
                sqlstr += ",4);";

                new Data().Edit(sqlstr);

                // The new row is appended to the cache, so it appears once the caller rebinds.
                DataRow dr2 = ((DataTable)ViewState["StaffTableInDepartment"]).NewRow();
                dr2.BeginEdit();
                dr2["sdid"] = idx;
                dr2["name"] = name;
                dr2["title"] = dr["职位"];
                dr2["department"] = department;
                dr2["officeplace"] = dr["办公地点"];
                dr2["telephone"] = dr["座机"];
                dr2["mobile"] = dr["mobile"];
                dr2["sign"] = new Utils().GetSign(dr["签名档"].ToString());
                dr2["isvalidated"] = 4;
                dr2.EndEdit();

                ((DataTable)ViewState["StaffTableInDepartment"]).Rows.Add(dr2);
            }


            message = null;
            return true;
        }

        /// <summary>
        /// Exports the checked rows of the current page to an Excel file named EmployeesData
        /// through Data.DataTable2Excel.
        /// </summary>
        protected void ButtonExportStaff_Click(object sender, EventArgs e)
        {
            bool selected = false;

            // Clone copies only the schema, so dt starts empty and receives a copy of each checked
            // row through ImportRow.
            DataTable dt = ((DataTable)ViewState["StaffTableInDepartment"]).Clone();

            for (int i = 0; i < GridViewStaff.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridViewStaff.Rows[i].FindControl("CheckBoxSelect");

                if (cb.Checked)
                {
                    selected = true;

                    string sdid = GridViewStaff.DataKeys[i]["sdid"].ToString();

                    if (sdid == "")
                    {
                        continue;
                    }

                    // The cached row is found by sdid; the blank add row was skipped above because
                    // it has no sdid.
                    dt.ImportRow(((DataTable)ViewState["StaffTableInDepartment"]).Select("sdid=" + sdid)[0]);
                }
            }

            if (!selected)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请至少选择一项。");
                return;
            }

            // Columns are removed from the highest index down so earlier removals don't shift
            // later ones: removing 0 first would move 7 and 8 to 6 and 7. With the Staff column
            // order used by the inserts, the dropped columns are sdid, sign and isvalidated.
            dt.Columns.RemoveAt(8);
            dt.Columns.RemoveAt(7);
            dt.Columns.RemoveAt(0);

            new Data().DataTable2Excel(dt, "EmployeesData");
        }

        protected void GridViewStaff_RowEditing(object sender, GridViewEditEventArgs e)
        {
            //不管是编辑自身的数据还是部门管理员编辑下面的员工数据，都要求：
            //当编辑的是部门管理员（即有具体权限的协作者）的个人数据时待编辑的员工的权限等级不能高于部门管理员的权限等级。
            //这项判断是为了避免出现部门管理员将管理员地位员工的权限降下来的问题。

            int sdid = (int)GridViewStaff.DataKeys[e.NewEditIndex]["sdid"];

            // Both sdid and isvalidated are read through DataKeys, so the grid must declare them
            // as key names.
            int isvalidated = (int)GridViewStaff.DataKeys[e.NewEditIndex]["isvalidated"];

            int sdid_cur = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["sdid"];

            int isvalidated_cur = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            // Cancelled only when all three hold: a level 2 user editing another level 2 row gives
            // 2 <= 2 and is refused, while a level 4 row passes; the user with sdid 1 and anyone
            // editing their own row skip the check.
            if (isvalidated <= isvalidated_cur && sdid_cur != 1 && sdid_cur != sdid)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有编辑当前管理员地位员工个人数据的权限或者编辑该数据改变了管理员地位，请重新操作。");
                e.Cancel = true;
                return;
            }

            // Setting EditIndex and rebinding puts the row into edit mode; the controls disabled
            // below exist only after this bind.
            GridViewStaff.EditIndex = e.NewEditIndex;

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();

            //编辑自身的数据时不能修改签名档：
            if (sdid_cur == sdid)
            {
                ((TextBox)GridViewStaff.Rows[GridViewStaff.EditIndex].Cells[5].FindControl("TextBoxSign")).Enabled = false;
            }


            //权限等级为2的员工编辑自身的数据时不能改变其部门：
            if (sdid_cur == sdid && isvalidated == 2)
            {
                ((DropDownList)GridViewStaff.Rows[GridViewStaff.EditIndex].Cells[4].FindControl("DropDownListDepartment")).Enabled = false;
            }
        }

        /// <summary>
        /// Each duplicate check excludes this row's own sdid, so saving an unchanged name,
        /// telephone or mobile passes.
        /// </summary>
        protected void GridViewStaff_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            string sdid = GridViewStaff.DataKeys[e.RowIndex]["sdid"].ToString();

            string name = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[2].Controls[0]).Text;
            if (!OK_ExistNameInEditing(name, sdid)) { return; }

            string telephone = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[6].Controls[0]).Text;
            if (!OK_ExistTelephoneInEditing(telephone, sdid)) { return; }

            string mobile = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[7].Controls[0]).Text;
            if (!OK_ExistMobileInEditing(mobile, sdid)) { return; }


            // An empty sign box keeps the stored sign: the column is left out of both the SQL
            // update and the cached row.
            string signText = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[8].FindControl("TextBoxSign")).Text;

            string strSql = "Update Staff Set";
            strSql += " name='" + SqlText(name) + "'";
            strSql += ",title='" + SqlText(((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[3].Controls[0]).Text) + "'";
            strSql += ",department='" + SqlText(((DropDownList)GridViewStaff.Rows[e.RowIndex].Cells[4].FindControl("DropDownListDepartment")).SelectedItem.Text) + "'";
            strSql += ",officeplace='" + SqlText(((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[5].Controls[0]).Text) + "'";
            strSql += ",telephone='" + SqlText(telephone) + "'";
            strSql += ",mobile='" + SqlText(mobile) + "'";

            if (signText != "")
            {
                strSql += ",sign='" + SqlText(new Utils().GetSign(signText)) + "'";
            }

            // isvalidated is not part of this update, so editing a row never changes a staff
            // member's level.
            strSql += " where sdid=" + sdid;

            new Data().Edit(strSql);

            // The cached row is found by the same sdid, so the grid matches the database without a
            // reload.
            DataRow dr = ((DataTable)ViewState["StaffTableInDepartment"]).Select("sdid=" + sdid)[0];

            dr.BeginEdit();
            dr["name"] = name;
            dr["title"] = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[3].Controls[0]).Text;
            dr["department"] = ((DropDownList)GridViewStaff.Rows[e.RowIndex].Cells[4].FindControl("DropDownListDepartment")).SelectedItem.Text;
            dr["officeplace"] = ((TextBox)GridViewStaff.Rows[e.RowIndex].Cells[5].Controls[0]).Text;
            dr["telephone"] = telephone;
            dr["mobile"] = mobile;

            if (signText != "")
            {
                dr["sign"] = new Utils().GetSign(signText);
            }

            dr.EndEdit();

            GridViewStaff.EditIndex = -1;

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// Leaves edit mode without saving; the cache was not changed, so rebinding shows the
        /// stored values again.
        /// </summary>
        protected void GridViewStaff_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            GridViewStaff.EditIndex = -1;

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// Copies the header checkbox state onto every row checkbox on the current page.
        /// </summary>
        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb1 = (CheckBox)GridViewStaff.HeaderRow.FindControl("CheckBoxSelectAll");

            for (int i = 0; i < GridViewStaff.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridViewStaff.Rows[i].FindControl("CheckBoxSelect");
                cb.Checked = cb1.Checked;
            }
        }

        /// <summary>
        /// The header box ends up checked only when every row box on the page is checked; with no
        /// rows the loop leaves accumulated true.
        /// </summary>
        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb1 = (CheckBox)GridViewStaff.HeaderRow.FindControl("CheckBoxSelectAll");

            bool accumulated = true;

            for (int i = 0; i < GridViewStaff.Rows.Count; i++)
            {
                CheckBox cb = (CheckBox)GridViewStaff.Rows[i].FindControl("CheckBoxSelect");

                accumulated = accumulated && cb.Checked;
            }

            cb1.Checked = accumulated;
        }

        /// <summary>
        /// While the blank add row is in edit mode, recognised by its empty sdid, a move to the
        /// last page is ignored and the grid stays as it is.
        /// </summary>
        protected void GridViewStaff_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            int editIndex = GridViewStaff.EditIndex;

            if (editIndex != -1 && editIndex < GridViewStaff.DataKeys.Count)
            {
                if (GridViewStaff.DataKeys[editIndex]["sdid"].ToString() == "" &&
                    e.NewPageIndex == (GridViewStaff.PageCount - 1))
                {
                    return;
                }
            }

            // Targets outside 0 to PageCount minus 1 are ignored; otherwise the new page is shown
            // from the cache.
            if (e.NewPageIndex >= 0 && e.NewPageIndex < GridViewStaff.PageCount)
            {
                GridViewStaff.PageIndex = e.NewPageIndex;

                GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
                GridViewStaff.DataBind();
            }
        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The go-to list holds pages 1 to PageCount in order, so its selected index is the
            // zero-based page index: choosing 3 gives PageIndex 2.
            DropDownList ddlist = (DropDownList)GridViewStaff.BottomPagerRow.FindControl("DropDownListGo");

            GridViewStaff.PageIndex = ddlist.SelectedIndex;

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlist = (DropDownList)GridViewStaff.BottomPagerRow.FindControl("DropDownListPageSize");

            // The list values must parse as integers; the new size takes effect on the rebind,
            // after which GridViewStaff_DataBound refills both pager lists.
            GridViewStaff.PageSize = int.Parse(ddlist.SelectedValue);

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();
        }

        /// <summary>
        /// Runs after each bind to fill the custom pager, and returns when the grid created no
        /// bottom pager row.
        /// </summary>
        protected void GridViewStaff_DataBound(object sender, EventArgs e)
        {
            if (GridViewStaff.BottomPagerRow == null) { return; }

            // Forced visible whenever the pager row exists.
            GridViewStaff.BottomPagerRow.Visible = true;

            DropDownList ddlist1 = (DropDownList)GridViewStaff.BottomPagerRow.FindControl("DropDownListGo");

            // Items are page numbers 1 to PageCount with the current page preselected; e.g. 3
            // pages with PageIndex 1 gives 1, 2 (selected), 3.
            for (int i = 0; i < GridViewStaff.PageCount; i++)
            {
                int pageNumber = i + 1;

                ListItem item = new ListItem(pageNumber.ToString(CultureInfo.InvariantCulture));

                if (i == GridViewStaff.PageIndex)
                {
                    item.Selected = true;
                }

                ddlist1.Items.Add(item);
            }

            DropDownList ddlist2 = (DropDownList)GridViewStaff.BottomPagerRow.FindControl("DropDownListPageSize");

            // Preselects the current page size; the value must match one of the list's items.
            ddlist2.SelectedValue = GridViewStaff.PageSize.ToString(CultureInfo.InvariantCulture);
        }

        protected void GridViewStaff_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Only rows rendering in edit mode, alternate or not, get the department list and
            // widths; all other rows are left as bound.
            if ((e.Row.RowState == (DataControlRowState.Alternate | DataControlRowState.Edit) ||
                e.Row.RowState == DataControlRowState.Edit))
            {
                DropDownList ddlist = (DropDownList)e.Row.FindControl("DropDownListDepartment");

                int utype = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

                string department = (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];

                TreeNode nd = new Utils().FindNodeByNodeText(department, TreeViewDepartment.Nodes);

                // Level 1 gets the items built from the first root, other levels those built from
                // their own department's node.
                ListItemCollection items =
                    new Utils().GetDepartmentListItemCollection(utype == 1 ? TreeViewDepartment.Nodes[0] : nd);

                for (int i = 0; i < items.Count; i++)
                {
                    // The blank add row has an empty sdid and gets no preselected department;
                    // other rows preselect the item whose text equals the cached department.
                    string sdid = GridViewStaff.DataKeys[e.Row.RowIndex]["sdid"].ToString();

                    if (sdid != "" &&
                        items[i].Text == (string)((DataTable)ViewState["StaffTableInDepartment"]).Select("sdid=" + sdid)[0]["department"])
                    {
                        items[i].Selected = true;
                    }

                    ddlist.Items.Add(items[i]);
                }

                // Bound fields in edit mode render a TextBox as the cell's first control; cells
                // with no controls or another first control are skipped.
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    if (e.Row.Cells[i].Controls.Count == 0) { continue; }

                    TextBox tb = e.Row.Cells[i].Controls[0] as TextBox;

                    if (tb == null) { continue; }

                    // Widths follow the edit-row layout: 2 name, 3 title, 5 office place, 6
                    // telephone, 7 mobile.
                    switch (i)
                    {
                        case 2:
                            tb.Width = Unit.Pixel(110);
                            break;
                        case 3:
                            tb.Width = Unit.Pixel(80);
                            break;
                        case 5:
                            tb.Width = Unit.Pixel(100);
                            break;
                        case 6:
                            tb.Width = Unit.Pixel(100);
                            break;
                        case 7:
                            tb.Width = Unit.Pixel(150);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        protected void LinkButtonAddRootNode_Click(object sender, EventArgs e)
        {
            // Hides any message left from a previous use of the add-root modal before it is shown
            // again.
            addRootNodeMessage.Style.Add("display", "none");
        }

        protected void LinkButtonAddChildNode_Click(object sender, EventArgs e)
        {
            // Hides any message left from a previous use of the add-child modal before it is shown
            // again.
            addChildNodeMessage.Style.Add("display", "none");
        }

        protected void LinkButtonEditNode_Click(object sender, EventArgs e)
        {
            // Level 2 users cannot rename their own department; otherwise the edit modal is opened
            // by script and prefilled with the selected node's text.
            int utype = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            string department = (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];


            if (utype == 2 && TreeViewDepartment.SelectedNode.Text == department)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有编辑自己所在部门的权限。");

                return;
            }

            new Utils().ScriptExecute2(UpdatePanelMain,
                                      "var myModal = new bootstrap.Modal(document.getElementById('myEditNodeModal'),{});myModal.show();");

            editNodeMessage.Style.Add("display", "none");

            textEditNode.Value = TreeViewDepartment.SelectedNode.Text;
        }

        /// <summary>
        /// Adds a top-level department: validates the name, inserts it with parentid 0 and appends
        /// a node at the end of the tree.
        /// </summary>
        protected void ButtonAddRootNodeOk_Click(object sender, EventArgs e)
        {
            //获取添加的根部门名称：
            string departmentName = textRootNode.Value;

            if (!OK_NotExistDepartment(departmentName, addRootNodeCheck, addRootNodeTips, addRootNodeMessage)) { return; }

            DataTable dt1 = new Data().Inquiry("select MAX(sdid) from StaffDepartment;").Tables[0];

            DataTable dt2 = new Data().Inquiry("select COUNT(*) from StaffDepartment where parentid=0;").Tables[0];

            // The new department id is MAX(sdid) plus one over StaffDepartment, or 1 when the
            // table is empty; orderid is the current root count plus one, e.g. 3 roots give
            // orderid 4, so the new root sorts last.
            int did = dt1.Rows[0][0].ToString() == "" ? 1 : ((int)dt1.Rows[0][0]) + 1;

            int orderid = dt2.Rows[0][0].ToString() == "" ? 1 : ((int)dt2.Rows[0][0]) + 1;


            // Positional values: sdid, name, parentid, orderid, the columns LoadTreeView reads
            // back.
            string sqlstr = "Insert Into StaffDepartment";
            sqlstr += " Values(" + did;
            sqlstr += ",'" + SqlText(departmentName) + "'";
            sqlstr += ",0";
            sqlstr += "," + orderid + ")";

            new Data().Edit(sqlstr);


            TreeNode node = new TreeNode();

            node.Text = departmentName;
            // The node value holds the department id, which child adds, deletes and reordering
            // read back.
            node.Value = did.ToString(CultureInfo.InvariantCulture);

            TreeViewDepartment.Nodes.Add(node);


            // Success reuses the message block that validation errors use, switched to the success
            // style.
            addRootNodeCheck.Src = "image/prompt04.png";
            addRootNodeTips.InnerText = "根部门添加成功。";
            addRootNodeMessage.Attributes.Add("class", "alert alert-success alert-dismissible fade show");
            addRootNodeMessage.Style.Add("display", "block");
        }

        /// <summary>
        /// Adds a child under the selected node; parentid is the selected node's value and orderid
        /// its current child count plus one.
        /// </summary>
        protected void ButtonAddChildNodeOk_Click(object sender, EventArgs e)
        {
            //获取添加的子级部门名称：
            string departmentName = textChildNode.Value;

            if (!OK_NotExistDepartment(departmentName, addChildNodeCheck, addChildNodeTips, addChildNodeMessage)) { return; }


            DataTable dt1 = new Data().Inquiry("select MAX(sdid) from StaffDepartment;").Tables[0];

            // SelectedValue is the selected department's sdid, as set when the nodes are created.
            DataTable dt2 = new Data().Inquiry("select COUNT(*) from StaffDepartment where parentid=" + TreeViewDepartment.SelectedValue + ";").Tables[0];


            int did = dt1.Rows[0][0].ToString() == "" ? 1 : ((int)dt1.Rows[0][0]) + 1;

            int parentid = int.Parse(TreeViewDepartment.SelectedValue);

            int orderid = dt2.Rows[0][0].ToString() == "" ? 1 : ((int)dt2.Rows[0][0]) + 1;


            string sqlstr = "Insert Into StaffDepartment";
            sqlstr += " Values(" + did;
            sqlstr += ",'" + SqlText(departmentName) + "'";
            sqlstr += "," + parentid;
            sqlstr += "," + orderid + ")";

            new Data().Edit(sqlstr);


            TreeNode node = new TreeNode();

            node.Text = departmentName;
            node.Value = did.ToString(CultureInfo.InvariantCulture);

            // The node is appended under the selected node, which is expanded so the new child is
            // visible at once.
            TreeViewDepartment.SelectedNode.ChildNodes.Add(node);
            TreeViewDepartment.SelectedNode.Expand();


            addChildNodeCheck.Src = "image/prompt04.png";
            addChildNodeTips.InnerText = "子级部门添加成功。";
            addChildNodeMessage.Attributes.Add("class", "alert alert-success alert-dismissible fade show");
            addChildNodeMessage.Style.Add("display", "block");
        }

        /// <summary>
        /// Renames the selected department after checking that the name is not empty and not used
        /// by any other department.
        /// </summary>
        protected void ButtonEditNodeOk_Click(object sender, EventArgs e)
        {
            TreeNode nd = TreeViewDepartment.SelectedNode;

            string newDepartment = textEditNode.Value;
            string originDID = TreeViewDepartment.SelectedValue;

            if(!OK_NotExistDepartmentInEditing(newDepartment, originDID)) { return; }


            string sqlstr = "Update StaffDepartment set";
            sqlstr += " name='" + SqlText(newDepartment) + "'";
            sqlstr += " where sdid=" + originDID;

            new Data().Edit(sqlstr);


            // Cached rows are found by the old name, so this must run before nd.Text is changed
            // below; they then show the new name.
            DataRow[] rows = ((DataTable)ViewState["StaffTableInDepartment"]).Select("department='" + SqlText(nd.Text) + "'");

            for (int i = 0; i < rows.Count(); i++)
            {
                DataRow dr = rows[i];

                dr.BeginEdit();
                dr["department"] = newDepartment;
                dr.EndEdit();
            }

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();

            nd.Text = newDepartment;


            editNodeCheck.Src = "image/prompt04.png";
            editNodeTips.InnerText = "部门信息修改成功。";
            editNodeMessage.Attributes.Add("class", "alert alert-success alert-dismissible fade show");
            editNodeMessage.Style.Add("display", "block");
        }

        /// <summary>
        /// Deletes the selected department and all its descendants, after refusing the first root,
        /// a level 2 user's own department, and any department whose scoped staff include a row not
        /// soft-deleted (isvalidated other than 5).
        /// </summary>
        protected void LinkButtonDeleteNode_Click(object sender, EventArgs e)
        {
            TreeNode nd = TreeViewDepartment.SelectedNode;

            if (nd == TreeViewDepartment.Nodes[0])
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "根部门禁止删除。");
                return;
            }


            int utype = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            string department = (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];


            if (utype == 2 && nd.Text == department)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有删除自己所在部门的权限。");
                return;
            }


            DataTable staffTable =
                new Data().Inquiry("select * from Staff;").Tables[0];

            DataTable staffDepartmentTable =
                new Data().Inquiry("select * from StaffDepartment;").Tables[0];

            // The count uses freshly loaded tables, so staff added or soft-deleted since the grid
            // loaded are taken into account.
            if (CalcDataSource(TreeViewDepartment.SelectedNode.Text,
                               staffTable,
                               staffDepartmentTable).Select("isvalidated<>5").Count() > 0)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "该部门及其子级部门中存在员工数据，禁止删除。");
                return;
            }


            // A fresh department table is passed so Delete_cascade can still find child ids after
            // their parent rows are gone from the database.
            Delete_cascade(nd.Value, new Data().Inquiry("select * from StaffDepartment;").Tables[0]);


            TreeNode p = nd.Parent;

            // The previous sibling is looked up before removal, while the node still belongs to
            // that collection.
            TreeNode previous = new Utils().FindPreviousNode(nd, p == null ? TreeViewDepartment.Nodes : p.ChildNodes);

            if (p == null)
            {
                TreeViewDepartment.Nodes.Remove(nd);
            }
            else
            {
                p.ChildNodes.Remove(nd);
            }


            // Selection moves to the previous sibling, or to the parent when there is none.
            if (previous == null)
            {
                p.Select();
            }
            else
            {
                previous.Select();
            }


            // The tables loaded before the delete are reused to rebuild the grid for the newly
            // selected node.
            ViewState["StaffTableInDepartment"] = CalcDataSource(TreeViewDepartment.SelectedNode.Text,
                                                                 staffTable,
                                                                 staffDepartmentTable);

            GridViewStaff.DataSource = ViewState["StaffTableInDepartment"];
            GridViewStaff.DataBind();

            ViewState["SelectedNodeText"] = TreeViewDepartment.SelectedNode.Text;
        }

        /// <summary>
        /// Moves the selected department one place up among its siblings by swapping orderid values
        /// with the previous sibling, then rebuilds the tree.
        /// </summary>
        protected void LinkButtonUpNode_Click(object sender, EventArgs e)
        {
            TreeNode nd = TreeViewDepartment.SelectedNode;

            TreeNode p = nd.Parent;

            TreeNode previous = new Utils().FindPreviousNode(nd, p == null ? TreeViewDepartment.Nodes : p.ChildNodes);

            // The first sibling has nowhere to move, so nothing changes and no message is shown.
            if (previous == null) { return; }


            int utype = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            string department = (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];


            if (utype == 2 && nd.Text == department)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有变换自己所在部门次序的权限。");
                return;
            }


            // Both orderid values are read from the database, since tree nodes hold only names and
            // ids.
            object orderid1 = new Data().Inquiry("select orderid From StaffDepartment where sdid=" + nd.Value).Tables[0].Rows[0][0];
            object orderid2 = new Data().Inquiry("select orderid From StaffDepartment where sdid=" + previous.Value).Tables[0].Rows[0][0];

            // Swap example: node orderid 3 and previous 2 become 2 and 3, so LoadTreeView's
            // orderid sort shows them in reversed order.
            string strSql = "Update StaffDepartment Set orderid=" + orderid2 + " where sdid=" + nd.Value;
            new Data().Edit(strSql);


            string strSql2 = "Update StaffDepartment Set orderid=" + orderid1 + " where sdid=" + previous.Value;
            new Data().Edit(strSql2);


            // Clearing and reloading rebuilds every node in database order; ExpandAll keeps the
            // moved node visible, and it is reselected by text because the old node objects are
            // gone.
            TreeViewDepartment.Nodes.Clear();


            LoadTreeView(0, null, new Data().Inquiry("select * from StaffDepartment;").
                                              Tables[0]);

            TreeViewDepartment.ExpandAll();

            new Utils().FindNodeByNodeText(nd.Text, TreeViewDepartment.Nodes).Select();
        }

        /// <summary>
        /// Mirror of LinkButtonUpNode_Click, swapping orderid with the next sibling instead.
        /// </summary>
        protected void LinkButtonDownNode_Click(object sender, EventArgs e)
        {
            TreeNode nd = TreeViewDepartment.SelectedNode;

            TreeNode p = nd.Parent;

            TreeNode next = new Utils().FindNextNode(nd, p == null ? TreeViewDepartment.Nodes : p.ChildNodes);

            // The last sibling has nowhere to move, so nothing changes.
            if (next == null) { return; }


            int utype = (int)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["isvalidated"];

            string department = (string)((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["department"];


            if (utype == 2 && nd.Text == department)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "您没有变换自己所在部门次序的权限。");
                return;
            }


            object orderid1 = new Data().Inquiry("select orderid From StaffDepartment where sdid=" + nd.Value).Tables[0].Rows[0][0];
            object orderid2 = new Data().Inquiry("select orderid From StaffDepartment where sdid=" + next.Value).Tables[0].Rows[0][0];

            // Both statements are built from the values read before either update runs, so the two
            // rows exchange their original orderid values.
            string strSql = "Update StaffDepartment Set orderid=" + orderid2 + " where sdid=" + nd.Value;
            string strSql1 = "Update StaffDepartment Set orderid=" + orderid1 + " where sdid=" + next.Value;

            new Data().Edit(strSql);
            new Data().Edit(strSql1);


            TreeViewDepartment.Nodes.Clear();


            LoadTreeView(0, null, new Data().Inquiry("select * from StaffDepartment;").
                                              Tables[0]);

            TreeViewDepartment.ExpandAll();

            new Utils().FindNodeByNodeText(nd.Text, TreeViewDepartment.Nodes).Select();
        }

        /// <summary>
        /// 树型控件的方法：
        /// </summary>
        private void LoadTreeView(int parentid, TreeNode pnd, DataTable dt)
        {
            // Depth-first build: each call adds the rows whose parentid equals parentid, in
            // orderid order, under pnd (or at tree level when pnd is null), then recurses with
            // each row's sdid, so a first call with 0 loads the roots.
            DataView dv;

            dv = new DataView(dt);

            dv.RowFilter = "parentid=" + parentid;

            dv.Sort = "orderid";

            foreach (DataRowView drv in dv)
            {
                TreeNode nd = new TreeNode();

                nd.Text = drv["name"].ToString();

                nd.Value = drv["sdid"].ToString();

                if (pnd == null)
                {
                    TreeViewDepartment.Nodes.Add(nd);
                }
                else
                {
                    pnd.ChildNodes.Add(nd);
                }

                // A department is added before its children, so each recursive call has its parent
                // node ready.
                LoadTreeView(int.Parse(drv["sdid"].ToString()), nd, dt);
            }
        }
        /// <summary>
        /// 树型控件的方法：
        /// </summary>
        private static void Delete_cascade(string did, DataTable dt1)
        {
            // Deletes this department, then recurses into every snapshot row whose parentid is its
            // id; the snapshot was taken before any delete, so descendants are still found. E.g.
            // deleting 5 with child 8 and grandchild 9 removes 5, 8, 9 in that order.
            DataView dv;

            new Data().Edit("Delete From StaffDepartment where sdid=" + did);

            dv = new DataView(dt1);

            dv.RowFilter = "parentid=" + did;

            foreach (DataRowView drv in dv)
            {
                Delete_cascade(drv["sdid"].ToString(), dt1);
            }
        }

        /// <summary>
        /// Gridview的方法：
        /// </summary>
        private static DataTable CalcDataSource(string name, DataTable dtS, DataTable dtSD)
        {
            // Builds a DataView filter from the names GetDepartmentList returns: names A and B
            // give department in('A','B'). The last name is appended outside the loop to close the
            // quote and parenthesis, so the list must hold at least one name.
            List<string> queryDepartmentNameList = new Utils().GetDepartmentList(name, dtSD);

            string filterStr = "department in('";

            for (int i = 0; i < queryDepartmentNameList.Count - 1; i++)
            {
                filterStr += queryDepartmentNameList[i] + "','";
            }

            filterStr += queryDepartmentNameList[queryDepartmentNameList.Count - 1] + "')";

            // The filter is set on dtS's DefaultView and ToTable returns a new table with only the
            // matching rows, leaving dtS's rows in place.
            dtS.DefaultView.RowFilter = filterStr;

            return dtS.DefaultView.ToTable();
        }

        /// <summary>
        /// 姓名不能为空。判断姓名是否已存在。添加员工时用到。
        /// </summary>
        private bool OK_ExistName(string name)
        {
            // Empty names are refused before any lookup; a name already held by any staff row,
            // including soft-deleted ones, is refused too.
            if (name == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "姓名不能为空。");
                return false;
            }

            string strSql = "Select * from Staff where name='" + SqlText(name) + "'";

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "姓名已经存在。");

            return false;
        }

        /// <summary>
        /// 编辑员工时，姓名不能为空。判断姓名是否已存在。
        /// </summary>
        private bool OK_ExistNameInEditing(string name, string sdid)
        {
            if (name == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "姓名不能为空。");
                return false;
            }

            // Same check as OK_ExistName, but the row being edited is excluded by its sdid.
            string strSql = "Select * from Staff where name='" + SqlText(name) + "' and sdid<>" + sdid;

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "姓名已经存在。");

            return false;
        }

        /// <summary>
        /// 添加员工时，如果填写座机，判断是否已存在。
        /// </summary>
        private bool OK_ExistTelephone(string telephone)
        {
            // Telephone is optional: an empty value passes without a lookup.
            if (telephone == "")
            {
                return true;
            }

            string strSql = "Select * from Staff where telephone='" + SqlText(telephone) + "'";

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "座机号码已经存在。");

            return false;
        }

        /// <summary>
        /// 编辑员工时，如果填写座机，判断是否已存在。
        /// </summary>
        private bool OK_ExistTelephoneInEditing(string telephone, string sdid)
        {
            if (telephone == "")
            {
                return true;
            }

            // The row being edited is excluded by sdid, so keeping its own number passes.
            string strSql = "Select * from Staff where telephone='" + SqlText(telephone) + "' and sdid<>" + sdid;

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "座机号码已经存在。");

            return false;
        }

        /// <summary>
        /// 添加员工时， 如果填写手机，判断是否已存在。
        /// </summary>
        private bool OK_ExistMobile(string mobile)
        {
            // Mobile is optional: an empty value passes without a lookup.
            if (mobile == "")
            {
                return true;
            }

            string strSql = "Select * from Staff where mobile='" + SqlText(mobile) + "'";

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "手机号码已经存在。");

            return false;
        }

        /// <summary>
        /// 编辑员工时，如果填写手机，判断是否已存在。
        /// </summary>
        private bool OK_ExistMobileInEditing(string mobile, string sdid)
        {
            if (mobile == "")
            {
                return true;
            }

            // The row being edited is excluded by sdid, so keeping its own number passes.
            string strSql = "Select * from Staff where mobile='" + SqlText(mobile) + "' and sdid<>" + sdid;

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            new Utils().WebMessageBox2(UpdatePanelMain, "手机号码已经存在。");

            return false;
        }

        /// <summary>
        /// 判断部门名称是否为空或已存在：
        /// </summary>
        private bool OK_NotExistDepartment(string departmentName, HtmlImage nodeCheck, HtmlGenericControl nodeTips, HtmlGenericControl nodeMessage)
        {
            // Takes the icon, tips and message controls of the calling modal so the root and child
            // dialogs share one check; each error sets the icon and text and shows the block in
            // the danger style.
            string strSql;

            if (departmentName == "")
            {
                nodeCheck.Src = "image/prompt09.png";
                nodeTips.InnerText = "部门不能为空。";
                nodeMessage.Attributes.Add("class", "alert alert-danger alert-dismissible fade show");
                nodeMessage.Style.Add("display", "block");

                return false;
            }

            strSql = "Select * from StaffDepartment where name='" + SqlText(departmentName) + "'";

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            nodeCheck.Src = "image/prompt09.png";
            nodeTips.InnerText = "部门已经存在。";
            nodeMessage.Attributes.Add("class", "alert alert-danger alert-dismissible fade show");
            nodeMessage.Style.Add("display", "block");

            return false;
        }

        /// <summary>
        /// 编辑部门时，判断部门名称是否为空或已存在：
        /// </summary>
        private bool OK_NotExistDepartmentInEditing(string departmentName, string originDID)
        {
            string strSql;

            if (departmentName == "")
            {
                editNodeCheck.Src = "image/prompt09.png";
                editNodeTips.InnerText = "部门不能为空。";
                editNodeMessage.Attributes.Add("class", "alert alert-danger alert-dismissible fade show");
                editNodeMessage.Style.Add("display", "block");

                return false;
            }

            // The department being renamed is excluded by its id, so keeping the same name passes.
            strSql = "Select * from StaffDepartment where name='" + SqlText(departmentName) + "' and sdid<>" + originDID;

            if (new Data().Inquiry(strSql).Tables[0].Rows.Count == 0)
            {
                return true;
            }

            editNodeCheck.Src = "image/prompt09.png";
            editNodeTips.InnerText = "部门已经存在。";
            editNodeMessage.Attributes.Add("class", "alert alert-danger alert-dismissible fade show");
            editNodeMessage.Style.Add("display", "block");

            return false;
        }

        /// <summary>
        /// 将值转为可放入SQL单引号字符串中的文本：
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
            // becomes O''Neil. Convert.ToString turns null or DBNull into an empty string, and the
            // invariant culture keeps number formatting independent of the server culture.
            return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''");
        }
        #endregion Methods

    }

}
