/*
 * Tests View23.aspx, opened with a staff number in the query string; the page shows that user's
 * details, a list of templates and the matching orders in the GridViewWesTb grid. Tests choose a
 * template by posting DropDownListTemplate with one of the two ids below, then query by month
 * range, export checked rows and page the grid. Later posts repeat the template id so the grid
 * stays on that template. Orders are read back as SO-nnnn numbers in page order, and grid controls
 * by their generated names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class View23Tests : IClassFixture<Site>
    {
        /// <summary>
        /// Template ids posted as DropDownListTemplate values: All is used for queries, export and
        /// paging, and Unshipped for the condition test.
        /// </summary>
        private const string All = "7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A01", Unshipped = "7C1E2A40-0B6D-4F5E-9A31-2D8F6C4B1A02";
        private readonly Site site;
        public View23Tests(Site site) { this.site = site; }

        [Fact]
        public void OpenedWithTheStaffNumberShowsTheUserAndTheEnabledTemplates()
        {
            Browser b = site.Login("0001", "admin123");
            string page = b.Get("View23.aspx?0001");
            foreach (string s in new[] { "0001", "管理员", "总公司", "010-1001", "13800000001", "検索条件を選択", "全受注", "未出荷", "出荷済" })
                Assert.Contains(s, page);
            // Templates that are not enabled are left out of the list.
            Assert.DoesNotContain("旧テンプレート", page);
            // Opening the signed-in admin's own number omits the CKClient.clear() script, while
            // opening 0002 includes it.
            Assert.DoesNotContain("CKClient.clear();", page);
            Assert.Contains("CKClient.clear();", b.Get("View23.aspx?0002"));
        }

        [Fact]
        public void ATemplateShowsTheUsersOrdersThatMatchItsCondition()
        {
            Browser b = Choose(Unshipped);
            // Expected orders come straight from the source view with the unshipped condition and
            // the user's code, ordered by ID, and are fixed to four values so an empty result
            // cannot pass.
            object[] expected = site.Query("select 受注番号 from [Q00-10WG_OrderSheet全受注] where 出荷完了日 is null and 担当者コード='0001' order by ID")
                .Rows.Cast<System.Data.DataRow>().Select(r => r[0]).ToArray();
            Assert.Equal(new object[] { "SO-2409", "SO-2410", "SO-2411", "SO-2501" }, expected);
            Assert.Equal(expected, Orders(b.Html));
        }

        [Fact]
        public void MonthRangeKeepsTheRowsSoldInItAndAnEmptyMonthGivesItsMessage()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("View23.aspx?0001");
            // Querying before any template is chosen asks for a condition first.
            Assert.Contains("検索条件を選択してください。", b.Post(new Dictionary<string, string> { { "dateTime1", "2024-03" }, { "dateTime2", "2024-06" }, { "ButtonQuery", "検索" } }));
            Choose(All, b);
            // Each missing month has its own message: 売上登録日 for the start and 出荷完了日 for the end.
            Assert.Contains("売上登録日の月を指定してください。", Query(b, "", "2024-06"));
            Assert.Contains("出荷完了日の月を指定してください。", Query(b, "2024-03", ""));
            // Both end months are included, so the first range yields four orders.
            Assert.Equal(new[] { "SO-2403", "SO-2404", "SO-2405", "SO-2406" }, Orders(Query(b, "2024-03", "2024-06")));
            Assert.Equal(new[] { "SO-2411", "SO-2501" }, Orders(Query(b, "2024-11", "2025-01")));
        }

        [Fact]
        public void ExportHoldsExactlyTheCheckedRows()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("View23.aspx?0001");
            Assert.Contains("あなたは一つも行を選択していません!", b.Post(new Dictionary<string, string> { { "ButtonExportWesTb", "Excel出力" } }));
            Choose(All, b);
            // Export with nothing checked is refused again after a template is chosen.
            b.Post(new Dictionary<string, string> { { "DropDownListTemplate", All }, { "ButtonExportWesTb", "Excel出力" } });
            Assert.Contains("あなたは一つも行を選択していません!", b.Html);
            // Row check box names in page order; turning on the second and the fourth exports just
            // those two orders.
            List<string> boxes = Fields(b.Html, "$CheckBoxSelect");
            string xls = b.Post(new Dictionary<string, string> { { "DropDownListTemplate", All }, { boxes[1], "on" }, { boxes[3], "on" },
                { "ButtonExportWesTb", "Excel出力" } });
            // The export is an HTML table served with an Excel content type, and it leaves out the
            // SelectFlag column.
            Assert.StartsWith("application/ms-excel", b.ContentType);
            Assert.Equal(new[] { "SO-2402", "SO-2404" }, Orders(xls));
            Assert.Contains("<td>45000</td>", xls);
            Assert.DoesNotContain("SelectFlag", xls);
        }

        [Fact]
        public void PagingPageSizeAndSelectAll()
        {
            Browser b = Choose(All);
            // With ten rows per page, the twelve orders leave two for the second page.
            Assert.Equal(10, Orders(b.Html).Length);
            // Fields finds LinkButtonNext in a __doPostBack call, because links carry their names
            // there and not in a name attribute.
            b.PostBack(Fields(b.Html, "$LinkButtonNext")[0], "", new Dictionary<string, string> { { "DropDownListTemplate", All } });
            Assert.Equal(new[] { "SO-2411", "SO-2501" }, Orders(b.Html));
            string go = Fields(b.Html, "$DropDownListGo")[0];
            b.PostBack(go, "", new Dictionary<string, string> { { "DropDownListTemplate", All }, { go, "1" } });
            Assert.Equal("SO-2401", Orders(b.Html)[0]);
            string size = Fields(b.Html, "$DropDownListPageSize")[0];
            b.PostBack(size, "", new Dictionary<string, string> { { "DropDownListTemplate", All }, { size, "5" } });
            Assert.Equal(5, Orders(b.Html).Length);
            string all = Fields(b.Html, "$CheckBoxSelectAll")[0];
            b.PostBack(all, "", new Dictionary<string, string> { { "DropDownListTemplate", All }, { all, "on" } });
            // Five row boxes plus the select-all box are checked.
            Assert.Equal(6, Regex.Matches(b.Html, "type=\"checkbox\"[^>]*checked=\"checked\"").Count);
        }

        private Browser Choose(string template, Browser b = null)
        {
            // Reuses a given browser so a test keeps its earlier page; otherwise it logs in as the
            // admin.
            b = b ?? site.Login("0001", "admin123");
            b.Get("View23.aspx?0001");
            b.PostBack("DropDownListTemplate", "", new Dictionary<string, string> { { "DropDownListTemplate", template } });
            return b;
        }

        private static string Query(Browser b, string from, string to)
        {
            return b.Post(new Dictionary<string, string> { { "DropDownListTemplate", All }, { "dateTime1", from }, { "dateTime2", to },
                { "ButtonQuery", "検索" } });
        }

        private static string[] Orders(string html)
        {
            // Order numbers are SO- followed by four digits, returned in page order with repeats
            // kept.
            return Regex.Matches(html, @"SO-\d{4}").Cast<Match>().Select(m => m.Value).ToArray();
        }

        private static List<string> Fields(string html, string suffix)
        {
            // Collects control names from name attributes and from __doPostBack links (quote
            // encoded as &#39;), keeps those ending in the suffix, and drops repeats so a control
            // named twice appears once.
            return Regex.Matches(html, "(?:name=\"|__doPostBack\\(&#39;)(GridViewWesTb[^\"&]*)").Cast<Match>().Select(m => m.Groups[1].Value)
                .Where(n => n.EndsWith(suffix)).Distinct().ToList();
        }
    }
}
