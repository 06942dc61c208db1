/*
 * Tests Mng12.aspx, a grid of per-staff inquiry rows chosen by a template tree, using Browser
 * sessions on one shared Site. Admin and manager sessions check which rows each may see, the sums,
 * text and month queries, adding with its field checks, editing, export, deletion, paging and
 * select-all. Ids reads row IDs from a page, and Pager and Fields find generated control names.
 * Saved data is checked straight in the database through site.Scalar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    // Group 質量 (tree node 0_0, ENQUIRY_DATA_TEMPLATE_2) is only read; changes go to group 安全 (node 0_1, template 3).
    public class Mng12Tests : IClassFixture<Site>
    {
        private readonly Site site;
        public Mng12Tests(Site site) { this.site = site; }

        [Fact]
        public void OpensOnTheFirstGroupWithStaffItemsAndSumsAndSendsStrangersToTheMainPage()
        {
            Browser b = site.Login("0001", "admin123");
            string page = b.Get("Mng12.aspx?1");
            Assert.DoesNotContain("window.open", page);
            Assert.Contains("sel|0_1", page);
            Assert.DoesNotContain("sel|0&", page);
            // The admin sees all four rows of the first group, in ID order.
            Assert.Equal(new[] { "1", "2", "3", "4" }, Ids(page));
            Assert.Matches("<td>2</td><td[^>]*>0002</td><td[^>]*>张经理</td><td[^>]*>研发部</td>", page);
            Assert.Matches("(?s)Q_DEFECT.*Q_RETURN.*Q_NOTE.*INQUIRY_YEAR", page);
            // The sums row shows 11 and 3, followed by an empty cell.
            Assert.Matches(">11</td><td[^>]*>3</td><td[^>]*>&nbsp;</td>", page);
            // A power-3 user is sent back to the main frame by script.
            Assert.Equal("<script language='javascript'>window.open('index.aspx','_top');</script>", b.Get("Mng12.aspx?3"));
            // The other groups are moved to the root for this check and moved back in the finally
            // block, so later tests see the usual tree.
            site.Sqlite("update INI_ITEM_GROUP set PARENT_NO = 0 where GROUP_NO > 1"); // the first group has none under it
            try { b.Get("Mng12.aspx?1"); Assert.Equal(System.Net.HttpStatusCode.OK, b.Status); }
            finally { site.Sqlite("update INI_ITEM_GROUP set PARENT_NO = 1 where GROUP_NO > 1"); }
        }

        [Fact]
        public void ManagerSeesAndAddsOnlyInTheirDepartments()
        {
            Browser b = site.Login("0002", "manager123");
            string page = b.Get("Mng12.aspx?2");
            // A manager sees only IDs 2 and 3, and the sums cover only those rows.
            Assert.Equal(new[] { "2", "3" }, Ids(page));
            Assert.Matches(">7</td><td[^>]*>2</td><td[^>]*>&nbsp;</td>", page);
            page = b.Post(new Dictionary<string, string> { { "ButtonAddWesData", "新增" } });
            // Adding someone from a department the manager does not hold is refused.
            Assert.Contains("您沒有權限建立 市场部 部門", Add(b, page, "0004", "王停用", "市场部", "1", "1"));
        }

        [Fact]
        public void TextAndMonthQueriesFilterTheRows()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Mng12.aspx?1");
            // The text query matches part of the chosen column, so 经理 finds 张经理.
            Assert.Equal(new[] { "2" }, Ids(b.Post(new Dictionary<string, string> { { "DropDownListQuery", "NAME_OF_STAFF" }, { "TextBoxQuery", "经理" }, { "ButtonQuery1", "查詢" } })));
            Assert.Contains("請選擇起始年月", Month(b, "", "2024-03"));
            Assert.Contains("請選擇截止年月", Month(b, "2024-01", ""));
            // Both months are required; January to March 2024 keeps rows 1 and 2.
            Assert.Equal(new[] { "1", "2" }, Ids(Month(b, "2024-01", "2024-03")));
        }

        [Fact]
        public void AddChecksEachFieldThenSavesAndListsTheRow()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Mng12.aspx?1");
            // Switching to the second group sends the adds below to template 3 and leaves the
            // first group unchanged.
            b.PostBack("TreeViewTemplate", "sel|0_1");
            string page = b.Post(new Dictionary<string, string> { { "ButtonAddWesData", "新增" } });
            // Each call breaks one field and gets that field's message: an unknown work number, a
            // name or department that differs from the staff record, or a bad quantity.
            Assert.Contains("系統中不存在該員工號", Add(b, page, "0009", "李员工", "开发一组", "1", "1"));
            Assert.Contains("員工姓名不一致，系統裡的姓名是李员工", Add(b, page, "0003", "李", "开发一组", "1", "1"));
            Assert.Contains("部門編碼不一致，系統裡的部門編碼是开发一组", Add(b, page, "0003", "李员工", "研发部", "1", "1"));
            Assert.Contains("F/Qty: ", Add(b, page, "0003", "李员工", "开发一组", "x", "1"));
            // 1.5 is refused, so M/Qty must be a whole number.
            Assert.Contains("M/Qty: ", Add(b, page, "0003", "李员工", "开发一组", "1", "1.5"));
            // The sixth value fills the group's item column, which is S_CHECK in template 3.
            string saved = Add(b, page, "0003", "李员工", "开发一组", "7", "2", "9");
            Assert.DoesNotContain("alert(", saved);
            Assert.Matches("<td>\\d+</td><td[^>]*>0003</td><td[^>]*>李员工</td><td[^>]*>开发一组</td><td[^>]*>7</td><td[^>]*>2</td><td[^>]*>9</td>", saved);
            Assert.Equal(1L, site.Scalar("select count(*) from ENQUIRY_DATA_TEMPLATE_3 where STAFF_ID = '0003' and GEN_QTY = 7 and TEMP_QTY = 2 and S_CHECK = '9'"));
        }

        [Fact]
        public void EditSavesTheRow()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Mng12.aspx?1");
            b.PostBack("TreeViewTemplate", "sel|0_1");
            // ctl02 is the first data row, INQUIRY_ID 1 in this group.
            string page = b.Post(new Dictionary<string, string> { { "GridViewWesTb$ctl02$ButtonEdit", "編輯" } });
            Dictionary<string, string> f = Fields(page, "0002", "张经理", "研发部", "5", "1", "6");
            f["GridViewWesTb$ctl02$ButtonAdd"] = "更新";
            Assert.Matches("<td>1</td><td[^>]*>0002</td><td[^>]*>张经理</td><td[^>]*>研发部</td><td[^>]*>5</td><td[^>]*>1</td><td[^>]*>6</td>", b.Post(f));
            Assert.Equal("5|6", site.Scalar("select GEN_QTY||'|'||S_CHECK from ENQUIRY_DATA_TEMPLATE_3 where INQUIRY_ID = 1"));
        }

        [Fact]
        public void OtherGroupSaysNonNumericThenDeletesAndExportsOnlyTheCheckedRows()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Mng12.aspx?1");
            Assert.Contains("您沒有選擇要匯出的項目", b.Post(new Dictionary<string, string> { { "ButtonExportWesTb", "匯出" } }));
            // ctl03 and ctl05 are the second and fourth rows, those of 张经理 and 王停用; the admin's
            // row and the ID column stay out of the sheet.
            b.Post(new Dictionary<string, string> { { "GridViewWesTb$ctl03$CheckBoxSelect", "on" }, { "GridViewWesTb$ctl05$CheckBoxSelect", "on" }, { "ButtonExportWesTb", "匯出" } });
            string sheet = System.Text.Encoding.UTF8.GetString(b.Body);
            Assert.StartsWith("application/ms-excel", b.ContentType);
            Assert.True(sheet.Contains("张经理") && sheet.Contains("王停用") && !sheet.Contains("管理员") && !sheet.Contains("INQUIRY_ID"));

            string page = b.PostBack("TreeViewTemplate", "sel|0_1");
            Assert.Contains("S_CHECK", page);
            // Template 3's item column S_CHECK is labelled as a non-numeric column.
            Assert.Contains("非數值欄", page);
            Assert.Contains("您沒有選擇要刪除的項目", b.Post(new Dictionary<string, string> { { "ButtonDelete", "刪除" } }));
            // Deleting the second row removes INQUIRY_ID 2 from template 3.
            Assert.DoesNotContain("未查", b.Post(new Dictionary<string, string> { { "GridViewWesTb$ctl03$CheckBoxSelect", "on" }, { "ButtonDelete", "刪除" } }));
            Assert.Equal(0L, site.Scalar("select count(*) from ENQUIRY_DATA_TEMPLATE_3 where INQUIRY_ID = 2"));
        }

        [Fact]
        public void PagesChangesPageSizeAndSelectsAll()
        {
            // Twelve extra rows, IDs 101 to 112, give template 3 enough rows for several pages of
            // five.
            site.Sqlite("insert into ENQUIRY_DATA_TEMPLATE_3 (INQUIRY_ID, STAFF_ID, GEN_QTY, TEMP_QTY, S_CHECK) values " +
                string.Join(",", Enumerable.Range(101, 12).Select(i => "(" + i + ", '0003', 1, 1, '1')")));
            Browser b = site.Login("0001", "admin123");
            b.Get("Mng12.aspx?1");
            string page = b.PostBack("TreeViewTemplate", "sel|0_1");
            string[] first = Ids(page = b.PostBack(Pager(page, "DropDownListPageSize"), "", new Dictionary<string, string> { { Pager(page, "DropDownListPageSize"), "5" } }));
            Assert.Equal(5, first.Length);
            string[] second = Ids(page = b.PostBack(Pager(page, "LinkButtonNext")));
            Assert.Equal(5, second.Length);
            // The next page continues in ID order.
            Assert.True(int.Parse(second[0]) > int.Parse(first[4]));
            // Going to page 1 returns the same five rows.
            Assert.Equal(first, Ids(page = b.PostBack(Pager(page, "DropDownListGo"), "", new Dictionary<string, string> { { Pager(page, "DropDownListGo"), "1" } })));
            page = b.PostBack("GridViewWesTb$ctl01$CheckBoxSelectAll", "", new Dictionary<string, string> { { "GridViewWesTb$ctl01$CheckBoxSelectAll", "on" } });
            // Five row boxes, plus the header's select-all box.
            Assert.Equal(6, Regex.Matches(page, "CheckBoxSelect[^>]*checked=\"checked\"").Count);
        }

        private static string[] Ids(string page)
        {
            return Regex.Matches(page, "CheckBoxSelect\" type=\"checkbox\"[^>]*/></td><td>(\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Pager(string page, string name)
        {
            return Regex.Match(page, @"GridViewWesTb\$ctl\d+\$" + name).Value;
        }

        private static string Month(Browser b, string from, string to)
        {
            return b.Post(new Dictionary<string, string> { { "dateTime1", from }, { "dateTime2", to }, { "ButtonQuery2", "年月查詢" } });
        }

        // The edit row's text boxes in cell order: staff id, name, department, F/Qty, M/Qty, then the items.
        private static Dictionary<string, string> Fields(string page, params string[] values)
        {
            // Zip pairs names with values in order and stops at the shorter list, so extra values
            // are dropped and text boxes past the last value are not posted.
            string[] names = Regex.Matches(page, "<input type=\"text\"(?: value=\"[^\"]*\")? name=\"(GridViewWesTb\\$ctl\\d+\\$ctl\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            return names.Zip(values, (n, v) => new KeyValuePair<string, string>(n, v)).ToDictionary(p => p.Key, p => p.Value);
        }

        private static string Add(Browser b, string page, params string[] values)
        {
            // The browser must hold the add page so that the postback carries that page's form
            // state.
            b.Html = page;
            return b.PostBack(Regex.Match(page, @"GridViewWesTb\$ctl\d+\$LinkButtonAddOk").Value, "", Fields(page, values));
        }
    }
}
