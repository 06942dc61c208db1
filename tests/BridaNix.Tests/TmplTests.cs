/*
 * Drives the template page Tmpl.aspx as the admin through one shared Site fixture. It covers the
 * template tree, the test points of the selected template in the GridViewWesField grid, and the
 * workbook each template downloads and accepts on Upld12.aspx. Helpers turn HTML back into state:
 * Tree reads tree node labels in order, Select posts a tree postback by node index, Row and Field
 * find the grid's generated control-name prefixes, F builds form dictionaries from alternating
 * keys and values, and N reads one SQL number. Tests seed rows with site.Sqlite before opening the
 * page and check results both in the returned HTML and in the template, wesfield, setValue and
 * FieldList_n tables. Because the fixture is shared, tests add names of their own, and order
 * checks compare against the tree read earlier in the same test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class TmplTests : IClassFixture<Site>
    {
        private readonly Site site;
        public TmplTests(Site site) { this.site = site; }

        [Fact]
        public void LoadSelectsTheFirstTemplateAndQueryFilters()
        {
            Browser b = Open();
            // The seeded first template opens selected, so its grid rows are already on the page.
            Assert.Equal("水质监测", Tree(b.Html)[0]);
            Assert.Contains("<td>PH</td>", b.Html);
            // Querying by 检测点名称 filters grid rows by name, so Turbidity excludes the PH row.
            Assert.DoesNotContain("<td>PH</td>", b.Post(F("DropDownListQuery", "检测点名称", "TextBoxQuery", "Turbidity", "ButtonQuery", "查询")));
            string html = b.Post(F("DropDownListQuery", "检测点名称", "TextBoxQuery", "PH", "ButtonQuery", "查询"));
            Assert.Contains("<td>PH</td>", html);
            Assert.DoesNotContain("<td>Turbidity</td>", html);
        }

        [Fact]
        public void AddTemplateChecksTheName()
        {
            Browser b = Open();
            b.PostBack("LinkButtonAddTemplate");
            // Each call posts the add dialog from the browser's current page, so the cases run in
            // sequence, each starting from the previous response.
            Func<string, string> add = name => b.Post(F("textTemplate", name, "ButtonAddTemplateOk", "确定"));
            Assert.Contains("不能为空！", add(""));
            Assert.Contains("监测项目已经存在！", add("水质监测"));
            Assert.Contains("监测项目添加成功！", add("土壤监测"));
            Assert.Contains("土壤监测", Tree(b.Html));
            // After a reload the new template is still there, placed last in the tree.
            Assert.Equal("土壤监测", Tree(b.Get("Tmpl.aspx")).Last());
        }

        [Fact]
        public void RenameTemplateChecksTheNameAndKeepsTestPoints()
        {
            // Seeds template 旧名称 (prjID 20) with one test point Pb, linked to it by name through
            // tmplID, so the rename must carry that link along.
            site.Sqlite("INSERT INTO setValue (prjID, gpsID, itemName) VALUES (20, 'gtemplateConfigValue', '旧名称');" +
                "INSERT INTO template (prjID) VALUES (20); INSERT INTO wesfield (检测点ID, tmplID, 检测点名称) VALUES (20, '旧名称', 'Pb');");
            Browser b = Open();
            Select(b, "旧名称");
            b.PostBack("LinkButtonEditNode");
            // Renaming to an existing template's name is refused before the real rename.
            Assert.Contains("监测项目已经存在！", b.Post(F("textEditNode", "水质监测", "ButtonEditNodeOk", "确定")));
            Assert.Contains("监测警告成功修改！", b.Post(F("textEditNode", "新名称", "ButtonEditNodeOk", "确定")));
            // Reloading gives Select a fresh tree that shows the new name.
            b.Get("Tmpl.aspx");
            Select(b, "新名称");
            Assert.Contains("<td>Pb</td>", b.Html);
        }

        [Fact]
        public void DeleteTemplateWithItsDataButNotTheRoot()
        {
            Browser b = Open();
            Select(b, "空气监测");
            b.PostBack("LinkButtonDeleteNode");
            // The sum of the three counts is zero only when the template row for prjID 2, its
            // wesfield rows and its FieldList_2 table are all gone.
            Assert.Equal(0L, N("select (select count(*) from template where prjID = 2) + (select count(*) from wesfield where tmplID = '空气监测')" +
                " + (select count(*) from sqlite_master where name = 'FieldList_2')"));
            b.PostBack("LinkButtonAddTemplate");
            b.Post(F("textTemplate", "待删除", "ButtonAddTemplateOk", "确定"));
            Select(b, "待删除");
            AddTestPoint(b, "Hg");
            Assert.Equal(1L, N("select count(*) from wesfield where tmplID = '待删除'"));
            // Moves the new template up, at most nine times, until it is the first node in the
            // tree.
            for (int i = 0; i < 9 && Tree(b.Html)[0] != "待删除"; i++) b.PostBack("LinkButtonUpNode");
            b.PostBack("LinkButtonDeleteNode"); // the first one: then the root is selected
            Assert.Equal(0L, N("select count(*) from wesfield where tmplID = '待删除'"));
            // With the root now selected, a second delete is refused with a message.
            Assert.Contains("当前选中项为根节点，不允许删除！", b.PostBack("LinkButtonDeleteNode"));
            Assert.Empty(Tree(b.Get("Tmpl.aspx")).Intersect(new[] { "空气监测", "待删除" }));
            // No table whose name ends in either deleted template's name remains in sqlite_master.
            Assert.Equal(0L, N("select count(*) from sqlite_master where name like '%待删除' or name like '%空气监测'"));
        }

        [Fact]
        public void MoveUpAndDownIsKept()
        {
            Browser b = Open();
            List<string> before = Tree(b.Html);
            Select(b, "噪声监测");
            b.PostBack("LinkButtonUpNode");
            // One move up must lower its index by one and survive a reload; if it was at index 3
            // it must now be at 2.
            Assert.Equal(before.IndexOf("噪声监测") - 1, Tree(b.Get("Tmpl.aspx")).IndexOf("噪声监测"));
            Select(b, "噪声监测");
            b.PostBack("LinkButtonDownNode");
            // Moving it down again restores the exact order read at the start.
            Assert.Equal(before, Tree(b.Get("Tmpl.aspx")));
        }

        [Fact]
        public void AddTestPointChecks()
        {
            Browser b = Open();
            // The template's num is expected to grow by one for each test point added.
            long num = N("select num from template where prjID = 1");
            // Clicking add puts a new row in edit mode, and Row with an empty name finds that
            // row's control prefix.
            string page = b.Post(F("ButtonAddWesField", "添加")), row = Row(page, "");
            Func<string, string, string> add = (name, order) =>
            { b.Html = page; return b.PostBack(row + "LinkButtonAddOk", "", F(row + "ctl00", name, row + "ctl01", order, row + "CheckBoxType", "on")); };
            Assert.Contains("监测点不能为空！", add("", "3"));
            Assert.Contains("监测点不能使用系统保留字符！", add("报告备注", "3"));
            Assert.Contains("监测点名称重复！请更改。", add("PH", "3"));
            Assert.Contains("排序号不封合要求", add("DO", "x"));
            Assert.Contains("<td>DO</td>", add("DO", "3"));
            // The checked CheckBoxType is stored as 是否考核项目 = 1, with the name in gTable and 顺序号 3.
            Assert.Equal(1L, N("select 是否考核项目 from wesfield where tmplID = '水质监测' and gTable = 'DO' and 顺序号 = 3"));
            Assert.Equal(num + 1, N("select num from template where prjID = 1"));
        }

        [Fact]
        public void EditTestPointChecks()
        {
            Browser b = Open();
            // Row finds Turbidity's prefix, and its edit link opens the row editor that each save
            // below re-posts.
            string row = Row(b.Html, "Turbidity");
            string page = b.PostBack(row + "LinkButtonEdit");
            Func<string, string, string> save = (name, order) =>
            { b.Html = page; return b.PostBack(row + "LinkButtonEdit", "", F(row + "ctl00", name, row + "ctl01", order)); };
            Assert.Contains("监测点名称重复！", save("PH", "2"));
            Assert.Contains("监测点不能为空！", save("", "2"));
            Assert.Contains("排序号不封合要求", save("NTU", "two"));
            Assert.Contains("<td>NTU</td>", save("NTU", "5"));
            // The edit is saved on the same 检测点ID 2, with the new name in gTable.
            Assert.Equal(5L, N("select 顺序号 from wesfield where 检测点ID = 2 and gTable = 'NTU'"));
        }

        [Fact]
        public void DeleteCheckedTestPoints()
        {
            // Zn is seeded under 水质监测 so this test deletes a row that no other test checks.
            site.Sqlite("INSERT INTO wesfield (检测点ID, tmplID, 检测点名称, 顺序号) VALUES (30, '水质监测', 'Zn', 9)");
            Browser b = Open();
            Assert.Contains("没有选择监测点！", b.Post(F("ButtonDelete", "删除")));
            // Turning on Zn's row check box by its generated name and deleting must remove Zn from
            // the grid and from wesfield.
            Assert.DoesNotContain("<td>Zn</td>", b.Post(F(Row(b.Html, "Zn") + "check", "on", "ButtonDelete", "删除")));
            Assert.Equal(0L, N("select count(*) from wesfield where 检测点ID = 30"));
        }

        [Fact]
        public void EveryTemplateDownloadsItsWorkbookAndTakesItsUpload()
        {
            Browser b = Open();
            b.PostBack("LinkButtonAddTemplate");
            b.Post(F("textTemplate", "底泥监测", "ButtonAddTemplateOk", "确定"));
            Select(b, "底泥监测");
            AddTestPoint(b, "Cu");
            AddTestPoint(b, "Zn");
            b.Post(F("ButtonDownloadTemplate", "下载模板"));
            // The download is UTF-16 text split into lines: the third names the sheet and the
            // sixth is the tab-separated header, with five fixed columns followed by the
            // template's test points in order.
            string[] lines = Encoding.Unicode.GetString(b.Body).Split('\n');
            Assert.Equal("单一表格专用工作表名称是Sheet1", lines[2]);
            Assert.Equal("Department\tTestDate\tWs\tWeek\tTestPhase\tCu\tZn", lines[5]);
            // The template is renamed after the download, so the upload below must still find it
            // by its prjID.
            b.PostBack("LinkButtonEditNode");
            b.Post(F("textEditNode", "底泥", "ButtonEditNodeOk", "确定"));
            b.Get("Tmpl.aspx");
            Select(b, "水质监测");
            // NH3 is added to 水质监测 so that its header gains a column no earlier upload has seen.
            AddTestPoint(b, "NH3");
            // Covers templates 1 and 3 from seed data and the renamed template, whose prjID is
            // looked up in setValue by its new name.
            foreach (string id in new[] { "1", "3", N("select prjID from setValue where itemName = '底泥'").ToString() })
            {
                b.Get("Upld12.aspx?1");
                b.PostBack("LinkButtonDownloadTemplate", "", F("DropDownListTemplate", id));
                // The header comes from Upld12's own download, so the workbook matches whatever
                // columns it lists.
                string[] header = Encoding.Unicode.GetString(b.Body).Split('\n')[5].Split('\t');
                // Each row holds a department code, a test date, the department name, week 7 and
                // phase 1, and then each test-point cell holds its own column name, so the NH3
                // cell holds NH3.
                Func<string, string, string[]> row = (code, ws) => new[] { code, "2024-05-01", ws, "7", "1" }.Concat(header.Skip(5)).ToArray();
                b.Get("Upld12.aspx?1");
                b.Post(F("DropDownListTemplate", id, "ButtonWesTbUpload", "上传"), "FileUploadWesTb", "t.xlsx",
                    Site.Workbook(header, row("RD", "研发部"), row("HQ", "总公司")));
                // Both rows land in that template's FieldList table, found by week 7.
                Assert.Equal(2L, N("select count(*) from FieldList_" + id + " where Week = 7"));
            }
            // Two FieldList_1 rows with NH3 equal to 'NH3' show the added column was created and
            // filled.
            Assert.Equal(2L, N("select count(*) from FieldList_1 where NH3 = 'NH3'"));
        }

        [Fact]
        public void PagingPageSizeAndSelectAll()
        {
            // A recursive CTE seeds twelve test points, N1 to N12, under 噪声监测 with order numbers 1
            // to 12.
            site.Sqlite("WITH RECURSIVE n(v) AS (SELECT 1 UNION ALL SELECT v + 1 FROM n WHERE v < 12)" +
                " INSERT INTO wesfield (检测点ID, tmplID, 检测点名称, 顺序号) SELECT 100 + v, '噪声监测', 'N' || v, v FROM n");
            Browser b = Open();
            Select(b, "噪声监测");
            // The second page holds N11, so the first page stops before it.
            Assert.Contains("<td>N11</td>", b.PostBack(Field(b.Html, "LinkButtonNext")));
            string go = Field(b.Html, "DropDownListPageIndex");
            // The go list takes a page number, and 1 returns to the first page.
            Assert.Contains("<td>N1</td>", b.PostBack(go, "", F(go, "1")));
            string size = Field(b.Html, "DropDownListPageSize");
            string html = b.PostBack(size, "", F(size, "5"));
            // At size 5, exactly five test-point cells are on the page.
            Assert.Equal(5, Regex.Matches(html, "<td>N\\d+</td>").Count);
            string all = Field(html, "checkall");
            // Select-all checks each row's box on the page, five here, counted as checked inputs
            // whose names end in $check.
            Assert.Equal(5, Regex.Matches(b.PostBack(all, "", F(all, "on")), "\\$check\" checked").Count);
        }

        private static void AddTestPoint(Browser b, string name)
        {
            // Adds a test point with order 9 to the selected template through the same empty-row
            // flow as AddTestPointChecks, without checking the response.
            string row = Row(b.Post(F("ButtonAddWesField", "添加")), "");
            b.PostBack(row + "LinkButtonAddOk", "", F(row + "ctl00", name, row + "ctl01", "9"));
        }

        private Browser Open()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Tmpl.aspx");
            return b;
        }

        /// <summary>
        /// A null scalar, which is what a query with no row gives, converts to 0.
        /// </summary>
        private long N(string sql) => Convert.ToInt64(site.Scalar(sql));

        /// <summary>
        /// Pairs alternating arguments into form fields, so F("a", "1", "b", "2") gives a=1 and
        /// b=2; an odd last argument is dropped, and a repeated key makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> F(params string[] kv) =>
            Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]);

        private static List<string> Tree(string html) =>
            Regex.Matches(html, "sel\\|0_\\d+&#39;\\)\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

        /// <summary>
        /// A label's list index is the n in sel|0_n; a missing name gives -1 and posts sel|0_-1.
        /// </summary>
        private static void Select(Browser b, string name) => b.PostBack("TreeViewTemplate", "sel|0_" + Tree(b.Html).IndexOf(name));

        // the name prefix of the grid row showing the test point ("": the row in edit mode)
        private static string Row(string html, string name)
        {
            // An empty name takes the first row with a ctl00 text box. Any other name takes the
            // row whose check box is followed by a number cell and then a cell holding exactly
            // that name, which is inserted into the pattern as given. The prefix ends in $, for
            // example GridViewWesField$ctl03$, so callers append control names, and it is empty
            // when nothing matches.
            string cell = name == "" ? "name=\"(GridViewWesField\\$ctl\\d+\\$)ctl00\"" : "name=\"(GridViewWesField\\$ctl\\d+\\$)check\"[^<]*</td><td>\\d*</td><td>" + name + "</td>";
            return Regex.Match(html, cell).Groups[1].Value;
        }

        /// <summary>
        /// Returns the full control name, such as GridViewWesField$ctl13$LinkButtonNext, or an
        /// empty string when it is absent.
        /// </summary>
        private static string Field(string html, string id) => Regex.Match(html, "(GridViewWesField\\$ctl\\d+\\$" + id + ")").Groups[1].Value;
    }
}
