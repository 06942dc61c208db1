/*
 * Code-behind for a staff portal frame and two pages it loads into an iframe. Each page's static
 * constructor validates a license before the type is used. On first load each page pulls the
 * signed-in staff row from Auth and branches on its integer Power value. Frame builds the
 * navigation and sets the iframe source. LogX fetches recent log rows through GetLog, filtered by
 * Power, tree node and a stored trusted-address string, and keeps the staff table, the trusted
 * address and the current log table in ViewState so that paging, filtering, selection and export
 * postbacks work without querying again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel;

using System.Configuration.Assemblies;

namespace BridaNix
{
    /// <summary>
    /// Outer page that fills the navigation list, the iframe source and the two title elements from
    /// the staff row and the additional table.
    /// </summary>
    [LicenseProvider(typeof(AppLicenseProvider))]
    public class Frame : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HtmlGenericControl title1;
        protected HtmlGenericControl title2;
        protected HtmlGenericControl admin;
        protected HtmlGenericControl navbarUl;
        protected HtmlGenericControl mainIframe;

        /// <summary>
        /// LicenseManager.Validate runs once per type before first use. If validation fails, the
        /// exception surfaces as a TypeInitializationException and the page type cannot be used.
        /// </summary>
        static Frame()
        {
            LicenseManager.Validate(typeof(Frame));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The navigation and titles are set only on the first request and are kept across
            // postbacks by the controls' own state.
            if (IsPostBack) return;

            DataTable Staff = new Auth().GetValidatedStaffTable();
            // A null staff table means no validated staff row, so nothing is filled in.
            if (Staff == null) return;
            // The first row is the staff row; Power must be stored as an int, or this cast throws.
            int Power = (int)Staff.Rows[0]["Power"];
            switch (Power) {
                case 1:
                    navbarUl.InnerHtml = "<li><a href='Home.aspx' target='mainIframe'>主页</a></li><li><a href='LogX.aspx?1' target='mainIframe'>查看日志</a></li>";
                    // Only Power 1 gets the extra log link with query string 1 and a visible admin
                    // element. LogX later compares that query string with the user's Power.
                    admin.Style.Add(HtmlTextWriterStyle.Display, "inline-block");
                    mainIframe.Attributes.Add("src", "Home.aspx");
                    break;
                case 2:
                    navbarUl.InnerHtml = "<li><a href='Home.aspx' target='mainIframe'>主页</a></li>";
                    mainIframe.Attributes.Add("src", "Home.aspx");
                    break;
                case 3:
                    navbarUl.InnerHtml = "<li><a href='Home.aspx' target='mainIframe'>主页</a></li>";
                    mainIframe.Attributes.Add("src", "Home.aspx");
                    break;
                default:
                    // Any Power other than 1, 2 or 3 is sent to Default.aspx, so the title lines
                    // below are not reached for that user.
                    Response.Redirect("Default.aspx");
                    break;
            }

            // Reads the first row of the additional table whose item is title1. If no row matches,
            // Rows[0] throws.
            title1.InnerText = new Data().Inquiry("select text from additional where item='title1'").Tables[0].Rows[0]["text"].ToString();
            title2.InnerText = (string)Staff.Rows[0]["Name"];
        }
    }

    [LicenseProvider(typeof(AppLicenseProvider))]
    public class Home : System.Web.UI.Page
    {
        protected HtmlForm form1;

        static Home()
        {
            LicenseManager.Validate(typeof(Home));
        }

        /// <summary>
        /// Start page for the iframe. It writes a fixed notice for every Power except 1, and writes
        /// nothing for Power 1.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) return;

            DataTable Staff = new Auth().GetValidatedStaffTable();
            if (Staff == null) return;
            int Power = (int)Staff.Rows[0]["Power"];
            if (Power != 1) Response.Write("重复刷新页面，速度过快。<br />重复刷新页面是数据库访问频率加快，速度过快是前端点击过快。<br />请稍候再做请求。");
        }
    }

    /// <summary>
    /// Log viewer. The tree selects a subset, dates narrow it, and rows can be paged, checked and
    /// exported. The trusted address string marks rows whose address does not contain it.
    /// </summary>
    [LicenseProvider(typeof(AppLicenseProvider))]
    public class LogX : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        protected TreeView TreeViewLog;
        protected HtmlInputText dateTime1;
        protected HtmlInputText dateTime2;
        protected Button ButtonQuery;
        protected Button ButtonSetLoginAddr;
        protected Button ButtonExportLog;
        protected GridView GridViewLog;
        protected Panel PanelSetLoginAddrModal;
        protected UpdatePanel UpdatePanelSetLoginAddr1;
        protected HtmlInputText textLoginAddr;
        protected UpdatePanel UpdatePanelSetLoginAddr2;
        protected Button ButtonSetLoginAddrOk;

        static LogX()
        {
            LicenseManager.Validate(typeof(LogX));
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) return;

            DataTable Staff = new Auth().GetValidatedStaffTable();
            // The staff table is stored before the null check, and every later handler reads it
            // back from ViewState instead of calling Auth again.
            ViewState["ValidatedStaffTable"] = Staff;
            if (Staff == null) return;
            string Power = ((DataTable)ViewState["ValidatedStaffTable"]).Rows[0]["Power"].ToString();
            // The query string without its leading '?' must equal the Power text, for example
            // LogX.aspx?1 for Power 1. A mismatch only writes the notice, and loading continues.
            if (Power != ClientQueryString.TrimStart('?')) Response.Write("重复刷新页面，速度过快。<br />重复刷新页面是数据库访问频率加快，速度过快是前端点击过快。<br />请稍候再做请求。");

            // Cached for GridViewLog_RowDataBound, which colours address cells during every
            // DataBind.
            ViewState["TrustClientAddr"] = new Data().Inquiry("select value from additional where item='TrustClientAddr'").Tables[0].Rows[0]["value"].ToString();
            ButtonSetLoginAddr.Visible = Power == "1";
            // The first tree node is selected so that GetLog receives a node value on the first
            // load.
            TreeViewLog.Nodes[0].Selected = true;
            ViewState["LogData"] = GetLog(TreeViewLog.SelectedValue, (DataTable)ViewState["ValidatedStaffTable"]);
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void TreeViewLog_SelectedNodeChanged(object sender, EventArgs e)
        {
            ViewState["LogData"] = GetLog(TreeViewLog.SelectedValue, (DataTable)ViewState["ValidatedStaffTable"]);
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        /// <summary>
        /// Both date boxes must be non-empty before filtering.
        /// </summary>
        protected void ButtonQuery_Click(object sender, EventArgs e)
        {
            if (dateTime1.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请选择起始时间");
                return;
            }
            if (dateTime2.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请选择终止时间");
                return;
            }
            string startTime = dateTime1.Value;
            string endTime = dateTime2.Value;
            // The log is fetched again before filtering, so each query narrows the full set for
            // the node rather than the previous result. The row filter compares Time with both
            // values as strings and excludes both bounds.
            ViewState["LogData"] = GetLog(TreeViewLog.SelectedValue, (DataTable)ViewState["ValidatedStaffTable"]);

            ((DataTable)ViewState["LogData"]).DefaultView.RowFilter = "Time>'" + startTime + "' and Time<'" + endTime + "'";
            // ToTable copies only the rows that pass the filter, so paging and export then work on
            // the filtered table alone.
            ViewState["LogData"] = ((DataTable)ViewState["LogData"]).DefaultView.ToTable();
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void ButtonSetLoginAddr_Click(object sender, EventArgs e)
        {
            textLoginAddr.Value = new Data().Inquiry("select value from additional where item='TrustClientAddr'").Tables[0].Rows[0]["value"].ToString();
        }

        protected void ButtonSetLoginAddrOk_Click(object sender, EventArgs e)
        {
            // Doubling single quotes keeps the value inside the SQL string literal, so O'Neil
            // becomes O''Neil.
            string sql = "update additional set value='" + textLoginAddr.Value.Replace("'", "''") + "' where item='TrustClientAddr'";
            new Data().Edit(sql);

            // The ViewState copy is updated so that the rebind below colours rows against the new
            // value. GetLog itself reads the value from the database.
            ViewState["TrustClientAddr"] = textLoginAddr.Value;
            ViewState["LogData"] = GetLog(TreeViewLog.SelectedValue, (DataTable)ViewState["ValidatedStaffTable"]);
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void ButtonExportLog_Click(object sender, EventArgs e)
        {
            bool chk = false;
            // Clone copies only the column schema, giving an empty table to collect the checked
            // rows.
            DataTable dt = ((DataTable)ViewState["LogData"]).Clone();
            for (int i = 0; i < GridViewLog.Rows.Count; i++)
            {
                // Only rows on the current grid page are checked, so rows on other pages are never
                // exported.
                CheckBox cb = (CheckBox)GridViewLog.Rows[i].FindControl("CheckBoxSelect");
                if (cb.Checked)
                {
                    chk = true;
                    // The grid's ID data key locates the matching row in the stored log table;
                    // ImportRow copies it into the export table.
                    dt.ImportRow(((DataTable)ViewState["LogData"]).Select("ID=" + GridViewLog.DataKeys[i]["ID"])[0]);
                }
            }
            if (!chk)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "没有做出选择");
                return;
            }
            // The first column is dropped before the table is handed to DataTable2Excel with the
            // name log.
            dt.Columns.RemoveAt(0);
            new Data().DataTable2Excel(dt, "log");
        }

        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)GridViewLog.HeaderRow.FindControl("CheckBoxSelectAll");
            for (int i = 0; i < GridViewLog.Rows.Count; i++)
            {
                CheckBox cb2 = (CheckBox)GridViewLog.Rows[i].FindControl("CheckBoxSelect");
                cb2.Checked = cb.Checked;
            }
        }
        
        /// <summary>
        /// The header box is ticked only if every row box on the page is ticked. With zero rows chk
        /// stays true, so the header box is ticked.
        /// </summary>
        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = (CheckBox)GridViewLog.HeaderRow.FindControl("CheckBoxSelectAll");
            bool chk = true;
            for (int i = 0; i < GridViewLog.Rows.Count; i++)
            {
                CheckBox cb2 = (CheckBox)GridViewLog.Rows[i].FindControl("CheckBoxSelect");
                chk = chk && cb2.Checked;
            }
            cb.Checked = chk;
        }

        protected void GridViewLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Out-of-range page requests are ignored, and the stored table is rebound without
            // querying again.
            if (e.NewPageIndex < 0 || e.NewPageIndex >= GridViewLog.PageCount) return;

            GridViewLog.PageIndex = e.NewPageIndex;
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)GridViewLog.BottomPagerRow.FindControl("DropDownListGo");
            // Drop-down items are built as page number plus one, so item index 1, labelled 2, is
            // PageIndex 1.
            GridViewLog.PageIndex = ddl.SelectedIndex;
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)GridViewLog.BottomPagerRow.FindControl("DropDownListPageSize");
            // The selected text must parse as an integer, or Int32.Parse throws.
            GridViewLog.PageSize = Int32.Parse(ddl.SelectedValue);
            GridViewLog.DataSource = ViewState["LogData"];
            GridViewLog.DataBind();
        }

        protected void GridViewLog_DataBound(object sender, EventArgs e)
        {
            // BottomPagerRow is null when the grid shows no pager, for example when all rows fit
            // on one page.
            if (GridViewLog.BottomPagerRow == null) return;
            GridViewLog.BottomPagerRow.Visible = true;
            DropDownList PageGo = (DropDownList)GridViewLog.BottomPagerRow.FindControl("DropDownListGo");
            // One item is added per page, and the current page is preselected. With 3 pages the
            // items are 1, 2 and 3.
            for (int i = 0; i < GridViewLog.PageCount; i++)
            {
                int PageTmp = i + 1;
                ListItem LitTmp = new ListItem(PageTmp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (i == GridViewLog.PageIndex) LitTmp.Selected = true;
                PageGo.Items.Add(LitTmp);
            }

            DropDownList PageSize = (DropDownList)GridViewLog.BottomPagerRow.FindControl("DropDownListPageSize");
            PageSize.SelectedValue = GridViewLog.PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        protected void GridViewLog_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.DataRow) return;
            // Cell 6 turns red when its text does not contain the trusted address.
            if (!e.Row.Cells[6].Text.Contains((string)ViewState["TrustClientAddr"]))
                e.Row.Cells[6].ForeColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Builds the SQL for the last rows of the log table. With max ID 5000 it keeps ID above
        /// 3000, then narrows by Power. Power 2 is limited to departments from GetDepartmentList,
        /// Power 3 to the user's own name, and Power 1 has no such limit. The node value then
        /// narrows by address: 0 adds nothing, 1 keeps addresses containing the trusted string, and
        /// 00 excludes them. Any other node value or Power returns null.
        /// </summary>
        private static DataTable GetLog(string value, DataTable Staff)
        {
            // 按需要组装数据库查询指令
            string sql = "select * from log where ID>(select max(ID) from log)-2000";
            // The trusted string has its quotes doubled once here, because it is placed inside
            // LIKE patterns below.
            string TrustClientAddr = new Data().Inquiry("select value from additional where item='TrustClientAddr'").Tables[0].Rows[0]["value"].ToString().Replace("'", "''");
            string Name = (string)Staff.Rows[0]["Name"];
            string C_Code = (string)Staff.Rows[0]["C_Code"];
            int Power = (int)Staff.Rows[0]["Power"];
            switch (Power) {
                case 1:
                    switch (value) {
                        case "0":
                            break;
                        case "1":
                            sql = sql + " and ClientAddr like '%" + TrustClientAddr + "%'";
                            break;
                        case "00":
                            sql = sql + " and ClientAddr not like '%" + TrustClientAddr + "%'";
                            break;
                        default:
                            return null;
                    }
                    break;

                case 2:
                    DataTable dat = new Data().Inquiry("select * from StaffDepartment").Tables[0];
                    List<string> lis = new Utils().GetDepartmentList(C_Code, dat);
                    sql = sql + " and (Department='";
                    // For departments A and B this appends " and (Department='A' or
                    // Department='B')". The list must hold at least one entry, since the last
                    // element is read directly.
                    for (int i = 0; i < lis.Count - 1; i++)
                        sql = sql + lis[i].Replace("'", "''") + "' or Department='";
                    sql = sql + lis[lis.Count - 1].Replace("'", "''") + "')";
                    switch (value) {
                        case "0":
                            break;
                        case "1":
                            sql = sql + " and ClientAddr like '%" + TrustClientAddr + "%'";
                            break;
                        case "00":
                            sql = sql + " and ClientAddr not like '%" + TrustClientAddr + "%'";
                            break;
                        default:
                            return null;
                    }
                    break;

                case 3:
                    sql = sql + " and Name='" + Name.Replace("'", "''") + "'";
                    switch (value) {
                        case "0":
                            break;
                        case "1":
                            sql = sql + " and ClientAddr like '%" + TrustClientAddr + "%'";
                            break;
                        case "00":
                            sql = sql + " and ClientAddr not like '%" + TrustClientAddr + "%'";
                            break;
                        default:
                            return null;
                    }
                    break;

                default:
                    return null;
            }
            // Rows are ordered by Time, which is also the order the grid pages through.
            return new Data().Inquiry(sql + " order by Time").Tables[0];
        }
    }
}
