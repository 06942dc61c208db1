/*
 * Admin-only page that manages copies of db/db.db3 kept as .db3 files in the backup folder. It
 * lists them, makes a new copy, copies one back over the live file, filters them by creation time
 * and deletes the checked ones. Inquiry builds a table of name, creationTime and length from the
 * folder. That table is held in ViewState["dt"] across postbacks. Every handler edits it and
 * rebinds GridViewBackup from it rather than rereading the folder, so the paging, delete and
 * checkbox handlers rely on the table matching the rows the grid shows.
 */
namespace BridaNix
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI.WebControls;

    public class Backup : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.UpdatePanel UpdatePanelMain;
        protected TextBox TextBoxFileName;
        protected Button ButtonBackup;
        protected System.Web.UI.HtmlControls.HtmlInputText dateTime1;
        protected System.Web.UI.HtmlControls.HtmlInputText dateTime2;
        protected Button ButtonQuery;
        protected Button ButtonDelete;
        protected GridView GridViewBackup;

        protected void Page_Load(object sender, EventArgs e)
        {
            // 判断当前人员是否属于管理员（每次请求，包括回发）
            DataTable dt = new Auth().GetValidatedStaffTable();
            // Runs on every request, postbacks included. A null table or an auth value other than
            // 1 gets a script redirect to index.aspx, and Response.End stops the page before any
            // event handler runs.
            if (dt == null || (int)dt.Rows[0]["auth"] != 1)
            {
                Response.Write("<script>window.location.href='index.aspx'</script>");
                Response.End();
            }
            if (!IsPostBack)
            {
                // Only the first GET reads the folder; postbacks reuse the ViewState copy, so
                // files added or removed on disk some other way show up only after a reload or a
                // query.
                ViewState["dt"] = Inquiry();
                GridViewBackup.DataSource = ViewState["dt"];
                GridViewBackup.DataBind();
            }
        }

        protected void ButtonBackup_Click(object sender, EventArgs e)
        {
            string FileName = TextBoxFileName.Text;
            if (FileName.Trim() == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请输入备份文件名！");
                return;
            }
            // The comparison ignores case, so "DB" or "Db" are refused as well.
            if (FileName.Equals("db", StringComparison.CurrentCultureIgnoreCase))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请勿使用 %%%Q%%DB%%_% 作为备份文件名，这样会覆盖原始数据库文件的！");
                return;
            }
            // Maps the candidate file and compares its folder with the mapped backup folder. For a
            // name like "a/b" the folder is backup\a, which differs, so the name is refused and
            // the copy can only land directly in backup.
            if (Path.GetDirectoryName(Server.MapPath("backup/" + FileName + ".db3")) != Server.MapPath("backup"))
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "备份文件名不能包含路径！");
                return;
            }
            // Checks the table in ViewState, not the disk. Single quotes are doubled so the name
            // stays one literal in the Select filter expression.
            if (((DataTable)ViewState["dt"]).Select("name='" + FileName.Replace("'", "''") + "'").Count() == 1)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "已存在相同文件名的备份文件，请修改！");
                return;
            }
            string strSourceFileName = Server.MapPath("db/db.db3");     //原始文件路径，注意要用 Server.MapPath() 函数来转换成绝对路径，否则会出错。
            string strDestinationFileName = Server.MapPath("backup/" + FileName + ".db3");  //备份文件路径。注意，备份文件路径必须是绝对路径。
            // No overwrite flag, so this throws if the target exists on disk but was missing from
            // the table, for example after a query narrowed the table.
            File.Copy(strSourceFileName, strDestinationFileName);
            File.SetLastWriteTime(strDestinationFileName, DateTime.Now);   //复制会保留源文件的修改时间（Mono 以它为创建时间），改为备份的此刻

            //查询备份文件的创建时间和大小
            FileInfo fileInfo = new FileInfo(strDestinationFileName);

            //插入新的行
            DataRow dr = ((DataTable)ViewState["dt"]).NewRow();
            dr.BeginEdit();
            dr["name"] = FileName;
            // Values are read back from the new file, so the row matches what Inquiry would show
            // for it later.
            dr["creationTime"] = fileInfo.CreationTime;
            dr["length"] = fileInfo.Length;
            dr.EndEdit();
            ((DataTable)ViewState["dt"]).Rows.InsertAt(dr, 0);

            // The new row was inserted at index 0, which keeps the newest-first order that Inquiry
            // produces.
            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void GridViewBackup_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName != "restore") return;

            // CommandArgument is parsed as an index into GridViewBackup.Rows. Cell 2 holds the
            // name as HTML-encoded text, so HtmlDecode turns entities such as &amp; back into
            // characters before the path is built.
            string FileName = Server.HtmlDecode(GridViewBackup.Rows[int.Parse(e.CommandArgument.ToString())].Cells[2].Text);
            string sourceFileName = Server.MapPath("backup/" + FileName + ".db3");
            string destinationFileName = Server.MapPath("db/db.db3");
            // Overwrite is true, so the chosen copy replaces the live database file; the current
            // contents are not saved first.
            File.Copy(sourceFileName, destinationFileName, true);

            new Utils().WebMessageBox2(UpdatePanelMain, "还原成功，数据库文件【db/db.db3】已被替换。");
        }

        protected void ButtonQuery_Click(object sender, EventArgs e)
        {
            // Both boxes only need to be non-empty; their text is not parsed here and goes
            // straight into the filter.
            if (dateTime1.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请输入查询起始时间！");
                return;
            }
            if (dateTime2.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请输入查询截止时间！");
                return;
            }

            string value1 = dateTime1.Value;
            string value2 = dateTime2.Value;
            // Rebuilds from disk so each query starts from the full listing, not from an earlier
            // query's subset.
            ViewState["dt"] = Inquiry();

            ((DataTable)ViewState["dt"]).DefaultView.RowFilter = "creationTime>='" + value1 + "' and creationTime<='" + value2 + "'";
            // ToTable copies the filtered rows, still newest first, into a new table that replaces
            // ViewState. Later backup, delete and paging then work on the filtered set only.
            ViewState["dt"] = ((DataTable)ViewState["dt"]).DefaultView.ToTable();

            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            bool isChecked = false;
            // Only rows on the current grid page are visited, so checkboxes on other pages are
            // never seen.
            for (int i = 0; i < GridViewBackup.Rows.Count; i++)
            {
                CheckBox checkBox = (CheckBox)GridViewBackup.Rows[i].FindControl("CheckBox1");
                if (checkBox.Checked)
                {
                    isChecked = true;
                    // 删除选中的记录
                    string name = Server.HtmlDecode(GridViewBackup.Rows[i].Cells[2].Text);
                    ((DataTable)ViewState["dt"]).Rows.Remove(((DataTable)ViewState["dt"]).Select("name='" + name.Replace("'", "''") + "'")[0]);

                    //删除该文件
                    string FileName = Server.MapPath("backup/" + name + ".db3");  //备份文件名
                    // The row has already left the table; the guard just skips the delete when the
                    // file is already gone from disk.
                    if (File.Exists(FileName))
                    {
                        File.Delete(FileName);
                    }
                }
            }
            // With nothing checked, the grid is not rebound.
            if (!isChecked)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请勾选至少一条记录再删除！");
                return;
            }
            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void GridViewBackup_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Out-of-range page indexes are ignored and leave the grid as it was.
            if ((e.NewPageIndex < 0) || (e.NewPageIndex >= GridViewBackup.PageCount)) return;

            GridViewBackup.PageIndex = e.NewPageIndex;
            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void DropDownListGo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // GridViewBackup_DataBound adds the page numbers in order, so the selected index is
            // the zero-based page index; item "3" is index 2.
            DropDownList ddlPageSelector = (DropDownList)GridViewBackup.BottomPagerRow.FindControl("DropDownListGo");
            GridViewBackup.PageIndex = ddlPageSelector.SelectedIndex;
            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void DropDownListPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlPageSelector = (DropDownList)GridViewBackup.BottomPagerRow.FindControl("DropDownListPageSize");
            // SelectedValue is parsed as the new number of rows per page.
            GridViewBackup.PageSize = int.Parse(ddlPageSelector.SelectedValue);
            GridViewBackup.DataSource = ViewState["dt"];
            GridViewBackup.DataBind();
        }

        protected void CheckBoxSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the header checkbox state onto each row checkbox on the current page.
            CheckBox CheckBoxSelectAll = (CheckBox)GridViewBackup.HeaderRow.FindControl("CheckBoxSelectAll");
            for (int i = 0; i < GridViewBackup.Rows.Count; i++)
            {
                CheckBox CheckBox1 = (CheckBox)GridViewBackup.Rows[i].FindControl("CheckBox1");
                CheckBox1.Checked = CheckBoxSelectAll.Checked;
            }
        }

        protected void CheckBoxSelect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox CheckBoxSelectAll = (CheckBox)GridViewBackup.HeaderRow.FindControl("CheckBoxSelectAll");
            // 表头的 checkbox 为是否全选
            bool isAllChecked = true;
            // Ends true only if every row on the page is checked; with no rows it stays true.
            for (int i = 0; i < GridViewBackup.Rows.Count; i++)
            {
                CheckBox CheckBox1 = (CheckBox)GridViewBackup.Rows[i].FindControl("CheckBox1");
                isAllChecked = isAllChecked && CheckBox1.Checked;
            }
            CheckBoxSelectAll.Checked = isAllChecked;
        }

        protected void GridViewBackup_DataBound(object sender, EventArgs e) //只是执行了从服务器到客户端的数据绑定之后才被调用
        {
            // GridView 分页部分处理
            // 如果没有底部分页行则直接返回
            if (GridViewBackup.BottomPagerRow == null) return;
            // Set visible so the page and page-size lists appear whenever a pager row exists.
            GridViewBackup.BottomPagerRow.Visible = true;

            // 设置第几页
            DropDownList ddlPageSelector = (DropDownList)GridViewBackup.BottomPagerRow.FindControl("DropDownListGo");
            // Runs after each DataBind and adds one item per page. For example, 3 pages gives "1",
            // "2" and "3", with the current page's item selected.
            for (int i = 0; i < GridViewBackup.PageCount; i++)
            {
                int intPageNumber = i + 1;
                ListItem lstItem = new ListItem(intPageNumber.ToString(CultureInfo.InvariantCulture));
                if (i == GridViewBackup.PageIndex)
                {
                    lstItem.Selected = true;
                }
                ddlPageSelector.Items.Add(lstItem);
            }
            // 设置每页行数
            DropDownList ddPageSize = (DropDownList)GridViewBackup.BottomPagerRow.FindControl("DropDownListPageSize");
            // The page size must match one of the list's item values; setting a value not in the
            // list throws.
            ddPageSize.SelectedValue = GridViewBackup.PageSize.ToString(CultureInfo.InvariantCulture);
        }

        private DataTable Inquiry()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("creationTime", typeof(DateTime));
            dt.Columns.Add("length", typeof(long));

            //读取备份目录下每一个文件的创建时间和大小
            DirectoryInfo dirInfo = new DirectoryInfo(Server.MapPath("backup/"));
            FileInfo[] backupFileInfoList = dirInfo.GetFiles("*.db3");
            foreach (FileInfo fileInfo in backupFileInfoList)
            {
                // db_.db3 is skipped, so that file never appears in the list and can't be restored
                // or deleted here.
                if (fileInfo.Name == "db_.db3") continue;
                DataRow dr = dt.NewRow();
                dr.BeginEdit();
                // Stored without the extension, because the other handlers append ".db3" when they
                // build paths.
                dr["name"] = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                dr["creationTime"] = fileInfo.CreationTime;
                dr["length"] = fileInfo.Length;
                dr.EndEdit();
                dt.Rows.Add(dr);
            }
            DataView dataView = dt.DefaultView;
            // ToTable returns a new table with its rows already in newest-first order, so row
            // position carries the order even without a view.
            dataView.Sort = "creationTime DESC";
            return dataView.ToTable();
        }
    }
}
