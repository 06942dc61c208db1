/*
 * Tests the staff and department page Staff12.aspx on a Staff12Site, whose prepare SQL adds six
 * departments and six staff rows to the schema's seed data. The helpers find tree nodes and grid
 * rows by their visible text in the last HTML. They post back tree selections, dialog buttons and
 * grid controls, then read back the alert text or the dialog message. Many steps depend on order
 * on one Browser: a Select or a first edit postback must come before the post that relies on that
 * page's view state. The last test calls Utils.GetDepartmentList directly on a DataTable it builds
 * itself.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class Staff12Site : Site
    {
        /// <summary>
        /// Department 乙1 has parent 6, which is 乙, so its one staff row counts under 乙. The staff
        /// row in 丙 is the only added one with a non-empty sign, 's'.
        /// </summary>
        public Staff12Site() : base(@"INSERT INTO StaffDepartment VALUES (5,'甲',1,3),(6,'乙',1,4),(7,'乙1',6,1),(8,'丙',1,5),(9,'丁',1,6),(10,'戊',1,7);
            INSERT INTO Staff (sdid,name,department,sign,isvalidated) VALUES (5,'甲员','甲','',3),(6,'乙员','乙1','',2),(7,'丙员','丙','s',3),
            (8,'丁一','丁','',3),(9,'丁二','丁','',3),(10,'戊员','戊','',3);") { }
    }

    public class Staff12Tests : IClassFixture<Staff12Site>
    {
        private readonly Site site;
        public Staff12Tests(Staff12Site site) { this.site = site; }

        /// <summary>
        /// Logs in and opens the page with the given query string, by default as the admin with 1.
        /// </summary>
        private Browser Open(string u = "0001", string p = "admin123", string q = "1") { Browser b = site.Login(u, p); b.Get("Staff12.aspx?" + q); return b; }
        /// <summary>
        /// Arguments alternate key and value, so F(a, 1, b, 2) gives a→1 and b→2; an odd last item
        /// is dropped.
        /// </summary>
        private static Dictionary<string, string> F(params string[] kv) { return Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]); }

        /// <summary>
        /// Returns the first capture group, with . also matching newlines, or an empty string when
        /// nothing matches.
        /// </summary>
        private static string M(string html, string re) { return Regex.Match(html, re, RegexOptions.Singleline).Groups[1].Value; }
        /// <summary>
        /// Finds the tree link whose text is the department and posts back its sel|... argument.
        /// The &amp;#39; is the encoded quote that closes that argument in the link's script.
        /// </summary>
        private static string Select(Browser b, string dept) { return b.PostBack("TreeViewDepartment", M(b.Html, @"(sel\|[0-9_]+)&#39;\)""[^>]*>" + dept + "<")); }
        /// <summary>
        /// Reads the text of element TreeViewDepartment_1, which the tests use as the department
        /// the page starts on.
        /// </summary>
        private static string Sel(string html) { return M(html, @"TreeViewDepartment_1""[^>]*>([^<]+)<"); }
        /// <summary>
        /// Returns the text of the first alert(...) call, or an empty string when the page shows
        /// none.
        /// </summary>
        private static string Alert(string html) { return M(html, @"alert\('([^']*)'\)"); }
        private static string Dlg(Browser b, string kind, string name)
        {
            // Edit uses textEditNode, ButtonEditNodeOk and the editNodeMessage div. Root and Child
            // insert Add into the button name and read addRootNodeMessage or addChildNodeMessage.
            string add = kind == "Edit" ? "" : "Add";
            return M(b.Post(F("text" + kind + "Node", name, "Button" + add + kind + "NodeOk", "")), "id=\"" + (add == "" ? "edit" : "add" + kind) + "NodeMessage\"(.*?)</div>");
        }
        /// <summary>
        /// Returns the names of all tree nodes in page order.
        /// </summary>
        private static List<string> Tree(string html) { return Regex.Matches(html, @"sel\|[0-9_]+&#39;\)""[^>]*>([^<]+)<").Cast<Match>().Select(m => m.Groups[1].Value).ToList(); }
        /// <summary>
        /// Returns the GridViewStaff$ctlNN$ prefix of the row whose number cell is followed by that
        /// name, or an empty string if the row is not shown.
        /// </summary>
        private static string Row(string html, string name) { return M(html, @"(GridViewStaff\$ctl\d+\$)CheckBoxSelect""[^<]*</td><td>\d+</td><td>" + name + "<"); }
        /// <summary>
        /// There is one edit link per data row, so this counts the rows on the current grid page.
        /// </summary>
        private static int Rows(string html) { return Regex.Matches(html, "_LinkButtonEdit\"").Count; }
        /// <summary>
        /// Finds the first grid control whose name ends in the given box and posts it back with
        /// value v, as the page-size, go-to-page and select-all controls expect.
        /// </summary>
        private static string Pick(Browser b, string box, string v) { string n = M(b.Html, @"(GridViewStaff\$ctl\d+\$" + box + ")"); return b.PostBack(n, "", F(n, v)); }
        /// <summary>
        /// True when 市场部 comes before 研发部 in the tree; a missing name has index -1.
        /// </summary>
        private static bool MarketFirst(string html) { List<string> t = Tree(html); return t.IndexOf("市场部") < t.IndexOf("研发部"); }

        [Fact]
        public void QueryStringAndEachLevelsStartingDepartment()
        {
            Browser a = Open();
            Assert.Equal("总公司", Sel(a.Html));
            Assert.DoesNotContain("index.aspx", a.Html);
            // Without a query string the page answers with a script that goes to index.aspx.
            Assert.Contains("location.href='index.aspx'", a.Get("Staff12.aspx"));
            Browser m = Open("0002", "manager123", "2");
            // A manager starts at their own department and cannot add a root. Other departments
            // are refused with no staff listed, and deleting their own department is refused.
            Assert.Equal("研发部", Sel(m.Html));
            Assert.Contains("<a disabled=\"disabled\" id=\"LinkButtonAddRootNode\">", m.Html);
            string other = Select(m, "市场部");
            Assert.Equal("您没有权限浏览该部门下的员工数据。", Alert(other));
            Assert.DoesNotContain("王停用", other);
            Assert.Equal("您没有删除自己所在部门的权限。", Alert(m.PostBack("LinkButtonDeleteNode")));
        }

        [Fact]
        public void AddDepartmentChecksTheName()
        {
            Browser b = Open();
            Assert.Contains("部门不能为空。", Dlg(b, "Root", ""));
            Assert.Contains("部门已经存在。", Dlg(b, "Root", "研发部"));
            Assert.Contains("根部门添加成功。", Dlg(b, "Root", "新根"));
            Select(b, "研发部");
            Assert.Contains("子级部门添加成功。", Dlg(b, "Child", "新子"));
            Assert.Equal(2, Tree(b.Html).Count(n => n == "新根" || n == "新子"));
            // The child's parentid is 2, the sdid of the department selected before the add.
            Assert.Equal(2, site.Scalar("select parentid from StaffDepartment where name='新子'"));
        }

        [Fact]
        public void RenamedDepartmentKeepsItsStaff()
        {
            Browser b = Open();
            Select(b, "甲");
            // The edit link opens the rename dialog for the selected department before any name is
            // posted.
            b.PostBack("LinkButtonEditNode");
            Assert.Contains("部门已经存在。", Dlg(b, "Edit", "丙"));
            Assert.Contains("部门信息修改成功。", Dlg(b, "Edit", "甲新"));
            // After a reload the renamed department still lists its staff row.
            b.Get("Staff12.aspx?1");
            Assert.Contains("甲员", Select(b, "甲新"));
        }

        [Fact]
        public void DeleteRefusedForRootAndActiveStaffTakesSubDepartments()
        {
            Browser b = Open();
            Assert.Equal("根部门禁止删除。", Alert(b.PostBack("LinkButtonDeleteNode")));
            Select(b, "丙");
            // 丙 has a staff row of its own, while 乙 has none but its child 乙1 has one.
            Assert.Equal("该部门及其子级部门中存在员工数据，禁止删除。", Alert(b.PostBack("LinkButtonDeleteNode")));
            Select(b, "乙"); // its only staff is the manager of 乙1: staff until deleted
            Assert.Equal("该部门及其子级部门中存在员工数据，禁止删除。", Alert(b.PostBack("LinkButtonDeleteNode")));
            // While 乙 is selected the grid also lists 乙1's staff. Deleting that row lets the node
            // be deleted together with its child, leaving no sdid 6 or 7.
            b.Post(F("ButtonDelete", "", Row(b.Html, "乙员") + "CheckBoxSelect", "on"));
            Assert.DoesNotContain("乙1", Tree(b.PostBack("LinkButtonDeleteNode")));
            Assert.Null(site.Scalar("select 1 from StaffDepartment where sdid in (6,7)"));
        }

        [Fact]
        public void MovedDepartmentKeepsItsOrderAfterAReload()
        {
            Browser b = Open();
            Select(b, "市场部");
            // Moving 市场部 up puts it before 研发部 and a reload keeps that order, so the order is
            // stored. Moving it down undoes it.
            Assert.True(MarketFirst(b.PostBack("LinkButtonUpNode")));
            Assert.True(MarketFirst(b.Get("Staff12.aspx?1")));
            Select(b, "市场部");
            Assert.False(MarketFirst(b.PostBack("LinkButtonDownNode")));
        }

        [Fact]
        public void AddStaffChecksNameAndPhonesThenInsertsInactive()
        {
            Browser b = Open();
            Select(b, "戊");
            // The add button puts an insert row in the grid, whose prefix is found through its
            // TextBoxSign box. In that row ctl00 is the name box and ctl04 the mobile box.
            string p = M(b.Post(F("ButtonAddStaff", "")), @"(GridViewStaff\$ctl\d+\$)TextBoxSign");
            System.Func<string, string, string> add = (name, mobile) => Alert(b.PostBack(p + "LinkButtonAddOk", "",
                F(p + "ctl00", name, p + "DropDownListDepartment", "10", p + "ctl04", mobile, p + "TextBoxSign", "pw")));
            Assert.Equal("姓名不能为空。", add("", ""));
            Assert.Equal("姓名已经存在。", add("戊员", ""));
            Assert.Equal("手机号码已经存在。", add("新员", "13800000002"));
            // An accepted row raises no alert, so Alert returns an empty string.
            Assert.Equal("", add("新员", "139"));
            Assert.Contains("<td>新员</td>", b.Html);
            // The concatenation reads 4, then the department name 戊 even though the list posted
            // its sdid 10, then GetSign of the typed pw.
            Assert.Equal("4戊" + new Utils().GetSign("pw"), site.Scalar("select isvalidated||department||sign from Staff where name='新员'"));
        }

        [Fact]
        public void EditStaffChecksPhonesAndReplacesTheSignOnlyWhenTyped()
        {
            Browser b = Open();
            Select(b, "丙");
            string p = Row(b.Html, "丙员");
            // In the edit row ctl00 is the name, ctl01 the title and ctl03 the landline;
            // department value 8 is 丙.
            var f = F(p + "ctl00", "丙员", p + "ctl01", "组长", p + "DropDownListDepartment", "8", p + "ctl03", "010-1001", p + "TextBoxSign", "");
            // The first postback of the edit link switches the row to edit mode, and posting it
            // again with the fields saves.
            b.PostBack(p + "LinkButtonEdit");
            Assert.Equal("座机号码已经存在。", Alert(b.PostBack(p + "LinkButtonEdit", "", f)));
            f[p + "ctl03"] = "";
            b.PostBack(p + "LinkButtonEdit", "", f);
            // An empty sign box keeps the stored sign s, while the new title is saved.
            Assert.Equal("组长|s", site.Scalar("select title||'|'||sign from Staff where sdid=7"));
            b.PostBack(p + "LinkButtonEdit");
            f[p + "TextBoxSign"] = "new";
            b.PostBack(p + "LinkButtonEdit", "", f);
            // A typed sign replaces the stored one with its GetSign value.
            Assert.Equal(new Utils().GetSign("new"), site.Scalar("select sign from Staff where sdid=7"));
        }

        [Fact]
        public void DeleteAndExportTheCheckedRows()
        {
            Browser b = Open();
            Assert.Equal("请至少选择一项。", Alert(b.Post(F("ButtonDelete", ""))));
            // The admin checks their own row and another one. The own row stays listed and the
            // other goes.
            string page = b.Post(F("ButtonDelete", "", Row(b.Html, "管理员") + "CheckBoxSelect", "on", Row(b.Html, "王停用") + "CheckBoxSelect", "on"));
            Assert.Contains("<td>管理员</td>", page);
            Assert.DoesNotContain("王停用", page);
            // sdid 1 keeps isvalidated 1 while sdid 4 becomes 5, so the deleted row stays in the
            // table with a new value.
            Assert.Equal("1,5", site.Scalar("select group_concat(isvalidated) from (select isvalidated from Staff where sdid in (1, 4) order by sdid)"));
            Assert.DoesNotContain("index.aspx", Open().Html);
            Browser deleted = new Browser(site);
            deleted.Get("Default.aspx");
            // Account 0004 is then refused at login with the disabled-account message.
            Assert.Contains("您的账号已被禁用", deleted.Post(F("txtUser", "0004", "txtPwd", "staff123", "inputRandomCode", Browser.Code(deleted.Html),
                "ButtonLogin", "登录")));
            Select(b, "丁");
            string one = Row(b.Html, "丁一");
            // The export answers with application/ms-excel, which is not HTML, so b.Html keeps the
            // grid page. Only the checked one of 丁's two rows is in the file.
            string xls = b.Post(F("ButtonExportStaff", "", one + "CheckBoxSelect", "on"));
            Assert.StartsWith("application/ms-excel", b.ContentType);
            Assert.Contains("丁一", xls);
            Assert.DoesNotContain("丁二", xls);
        }

        [Fact]
        public void ManagerEditingTheOwnRowSeesTheDepartmentListDisabledAndKeepsIt()
        {
            Browser m = Open("0002", "manager123", "2");
            string p = Row(m.Html, "张经理");
            string page = m.PostBack(p + "LinkButtonEdit");
            // A manager editing their own row gets the department list and the sign box rendered
            // disabled.
            Assert.Contains("<select name=\"" + p + "DropDownListDepartment\" disabled=\"disabled\"", page);
            Assert.Contains("name=\"" + p + "TextBoxSign\" disabled=\"disabled\"", page);
            // posted as a browser does: without the disabled fields
            m.PostBack(p + "LinkButtonEdit", "", F(p + "ctl00", "张经理", p + "ctl01", "经理", p + "ctl03", "010-1002", p + "ctl04", "13800000002"));
            // The title is saved and the department kept, even though the post carried no
            // department value.
            Assert.Equal("经理|研发部", site.Scalar("select title||'|'||department from Staff where sdid=2"));
        }

        [Fact]
        public void ImportUpdatesInsertsAndReportsBadRowsByLine()
        {
            // The header is followed by four data rows: an update of an existing 戊 row, a new row
            // with a landline, a row with an empty name, and a row with an unknown department.
            // Short rows are allowed.
            byte[] xlsx = Site.Workbook(new[] { "姓名", "部门", "职位", "办公地点", "座机", "mobile", "签名档" },
                new[] { "戊员", "戊", "主管", "", "", "", "" }, new[] { "导入", "戊", "", "", "010-8", "", "" },
                new[] { "", "戊", "" }, new[] { "某", "无此部", "" });
            string msg = Alert(Open().Post(F("ButtonImportStaffOk", ""), "FileUploadStaff", "s.xlsx", xlsx));
            Assert.Equal("数据部分有误，导入的员工数据记录如下。<br/></br>第3行(姓名不能为空。)</br>第4行(无此部不存在。)", msg);
            // The existing row got the new title and the new row its landline.
            Assert.Equal("主管|010-8", site.Scalar("select a.title||'|'||b.telephone from Staff a, Staff b where a.name='戊员' and b.name='导入'"));
            Browser b = Open();
            Select(b, "丙"); // 戊员 is not in the grid
            // Import is not limited to the department shown: updating a 戊 row while 丙 is selected
            // counts as one imported row.
            Assert.Equal("成功导入1行员工数据记录。", Alert(b.Post(F("ButtonImportStaffOk", ""), "FileUploadStaff", "s.xlsx",
                Site.Workbook(new[] { "姓名", "部门", "职位", "办公地点", "座机", "mobile", "签名档" }, new[] { "戊员", "戊", "主管", "", "", "", "" }))));
        }

        [Fact]
        public void GridPagingSelectAllAndQuery()
        {
            Browser b = Open();
            // At five rows per page, page two holds one of 丁's rows but not the admin's.
            Assert.Equal(5, Rows(Pick(b, "DropDownListPageSize", "5")));
            string page = Pick(b, "DropDownListGo", "2");
            Assert.Contains("丁一", page);
            Assert.DoesNotContain("管理员", page);
            page = Pick(b, "CheckBoxSelectAll", "on");
            // Select-all checks every row box plus the header box, hence rows plus one.
            Assert.Equal(Rows(page) + 1, Regex.Matches(page, "checked=\"checked\"").Count);
            // A title query matches part of the text, so each search term lists only the rows
            // containing it. A lone apostrophe still returns 200.
            page = b.Post(F("DropDownListQuery", "title", "TextBoxQuery", "经理", "ButtonQuery", ""));
            Assert.Contains("张经理", page);
            Assert.DoesNotContain("李员工", page);
            Assert.Contains("李员工", b.Post(F("DropDownListQuery", "title", "TextBoxQuery", "工程", "ButtonQuery", "")));
            b.Post(F("DropDownListQuery", "title", "TextBoxQuery", "'", "ButtonQuery", ""));
            Assert.Equal(System.Net.HttpStatusCode.OK, b.Status);
        }

        [Fact]
        public void DepartmentListIsTheDepartmentAndAllUnderIt()
        {
            DataTable t = new DataTable();
            t.Columns.Add("sdid", typeof(int)); t.Columns.Add("name"); t.Columns.Add("parentid", typeof(int));
            // Each token is sdid, name and parentid, so 1A0 puts A at the root, B and E under A, C
            // under B and D under C. The list for B is B with everything under it, C and D, while
            // E has nothing under it.
            foreach (string r in "1A0 2B1 3C2 4D3 5E1".Split(' ')) t.Rows.Add(r[0] - '0', r.Substring(1, 1), r[2] - '0');
            Assert.Equal(new[] { "B", "C", "D" }, new Utils().GetDepartmentList("B", t));
            Assert.Equal(new[] { "E" }, new Utils().GetDepartmentList("E", t));
        }
    }
}
