/*
 * Tests the login log page LogX.aspx with Browser sessions for the admin, a manager and a staff
 * member on one shared Site. The constructor makes sure real login rows exist. The tests read the
 * grid through Cells, Rows and Ids, which take the ID and the name from the two cells after each
 * row's select box. They cover opening the page from the frame, the refresh guard, the tree filter
 * by trusted address, what each power may see, date queries, the trusted-address dialog, export,
 * paging and select-all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class LogXTests : IClassFixture<Site>
    {
        private readonly Site site;

        /// <summary>Real logins of the admin, the manager (研发部) and the staff member (开发一组, by mobile), recorded by the login page.</summary>
        public LogXTests(Site site)
        {
            this.site = site;
            // Every test in the class gets a new instance on the same Site, so without this check
            // each one would add three more logins.
            if (Convert.ToInt32(site.Scalar("select count(*) from login")) >= 3) return;
            site.Login("0001", "admin123");
            site.Login("0002", "manager123");
            site.Login("13800000003", "staff123");
        }

        [Fact]
        public void AdminOpensTheLogFromTheFrameAndSeesEveryLogin()
        {
            Browser b = site.Login("0001", "admin123");
            string link = Regex.Match(b.Get("index.aspx"), "href='(LogX.aspx[^']*)'").Groups[1].Value;
            string page = b.Get(link);
            Assert.DoesNotContain("重复刷新页面", page);
            Assert.Contains("127.0.0.1", page);
            Assert.Contains("本机", page);
            List<string> rows = Rows(page);
            Assert.Contains("管理员", rows);
            Assert.Contains("张经理", rows);
            Assert.Contains("李员工", rows);
            // Asking for the page again at once trips the refresh guard, whose message is
            // StringTable entry 198.
            Assert.Contains("重复刷新页面", b.Get("LogX.aspx"));
        }

        [Fact]
        public void TreeFiltersByTrustAndEachPowerSeesItsOwnRecords()
        {
            Browser b = site.Login("0001", "admin123");
            int all = Rows(b.Get("LogX.aspx?1")).Count;
            Assert.Equal(all, Rows(b.PostBack("TreeViewLog", "sel|0_0")).Count);
            Assert.Empty(Rows(b.PostBack("TreeViewLog", "sel|0_1")));

            // A manager sees their own logins and those of their department's staff, but not the
            // admin's.
            List<string> manager = Rows(site.Login("0002", "manager123").Get("LogX.aspx?2"));
            Assert.Contains("张经理", manager);
            Assert.Contains("李员工", manager);
            Assert.DoesNotContain("管理员", manager);

            List<string> staff = Rows(site.Login("0003", "staff123").Get("LogX.aspx?3"));
            Assert.NotEmpty(staff);
            Assert.All(staff, n => Assert.Equal("李员工", n));
        }

        [Fact]
        public void DateRangeQueryNeedsBothDates()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("LogX.aspx?1");
            DateTime today = DateTime.Today;
            // The start date is checked before the end date, so leaving both empty reports the
            // start.
            Assert.Contains("alert('请选择起始时间')", Query(b, "", ""));
            Assert.Contains("alert('请选择终止时间')", Query(b, today.ToString("yyyy-MM-dd"), ""));
            // A range starting tomorrow holds none of today's logins, while today to tomorrow
            // does.
            Assert.Empty(Rows(Query(b, today.AddDays(1).ToString("yyyy-MM-dd"), today.AddDays(2).ToString("yyyy-MM-dd"))));
            Assert.Contains("李员工", Rows(Query(b, today.ToString("yyyy-MM-dd"), today.AddDays(1).ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void TrustedAddressDialogLoadsAndSavesAndOthersShowRed()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("LogX.aspx?1");
            Assert.Matches("id=\"textLoginAddr\"[^>]*value=\"127.0.0.1\"", b.Post(F("ButtonSetLoginAddr", "设置可信地址")));
            Assert.DoesNotContain("ButtonSetLoginAddr\"", site.Login("0002", "manager123").Get("LogX.aspx?2"));

            string page = b.Post(new Dictionary<string, string> { { "textLoginAddr", "10.1.1.1" }, { "ButtonSetLoginAddrOk", "确定" } });
            try
            {
                Assert.Equal("10.1.1.1", site.Scalar("select value from additional where item='TrustClientAddr'"));
                Assert.Equal(Rows(page).Count, Regex.Matches(page, "<td style=\"color:Red;\">127.0.0.1</td>").Count);
                Assert.Equal(Rows(page).Count, Rows(b.PostBack("TreeViewLog", "sel|0_1")).Count);
                Assert.Empty(Rows(b.PostBack("TreeViewLog", "sel|0_0")));
            }
            finally
            {
                b.Post(new Dictionary<string, string> { { "textLoginAddr", "127.0.0.1" }, { "ButtonSetLoginAddrOk", "确定" } });
            }
            Assert.DoesNotContain("color:Red", b.PostBack("TreeViewLog", "sel|0"));
        }

        [Fact]
        public void ExportCheckedRowsPagingAndSelectAll()
        {
            Browser b = site.Login("0001", "admin123");
            string page = b.Get("LogX.aspx?1");
            Assert.Contains("alert('没有做出选择')", b.Post(F("ButtonExportLog", "导出")));

            // Takes the generated name of the second row's select box and that row's name, so
            // exactly one row is exported.
            string second = Regex.Matches(page, "name=\"(GridViewLog\\$ctl\\d+\\$CheckBoxSelect)\"")[1].Groups[1].Value;
            string name = Rows(page)[1];
            b.Post(new Dictionary<string, string> { { second, "on" }, { "ButtonExportLog", "导出" } });
            Assert.StartsWith("application/ms-excel", b.ContentType);
            string xls = Encoding.UTF8.GetString(b.Body);
            // A single occurrence of the address shows that the sheet holds only the checked row;
            // the ID column is left out.
            Assert.Equal(1, Regex.Matches(xls, "127.0.0.1").Count);
            Assert.Contains(name, xls);
            Assert.DoesNotContain(">ID<", xls);

            while (Convert.ToInt32(site.Scalar("select count(*) from login")) < 6) site.Login("0001", "admin123");
            page = b.Get("LogX.aspx?1");
            // The loop above adds admin logins until at least six exist, so a page size of 5
            // leaves a second page. The pager's names carry generated ctl numbers, so Field reads
            // them from the current page each time.
            page = b.PostBack(Field(page, "DropDownListPageSize"), "", F(Field(page, "DropDownListPageSize"), "5"));
            Assert.Equal(5, Rows(page).Count);
            string firstPage = string.Join(",", Ids(page));
            page = b.PostBack(Field(page, "DropDownListGo"), "", F(Field(page, "DropDownListGo"), "2"));
            Assert.NotEqual(firstPage, string.Join(",", Ids(page)));
            page = b.PostBack(Field(page, "CheckBoxSelectAll"), "", F(Field(page, "CheckBoxSelectAll"), "on"));
            Assert.Equal(Rows(page).Count + 1, Regex.Matches(page, "checked=\"checked\"").Count);
        }

        private static string Query(Browser b, string start, string end)
        {
            return b.Post(new Dictionary<string, string> { { "dateTime1", start }, { "dateTime2", end }, { "ButtonQuery", "查询" } });
        }

        private static Dictionary<string, string> F(string key, string value)
        {
            return new Dictionary<string, string> { { key, value } };
        }

        private static string Field(string page, string id)
        {
            return Regex.Match(page, "name=\"(GridViewLog\\$ctl\\d+\\$" + id + ")\"").Groups[1].Value;
        }

        private static MatchCollection Cells(string page)
        {
            // Group 1 is the ID cell and group 2 the name cell after a row's select box; rows with
            // no select box, such as the header, do not match.
            return Regex.Matches(page, "CheckBoxSelect\"[^>]*/></td><td>(\\d+)</td><td>([^<]*)</td>");
        }

        /// <summary>The names of the grid's rows.</summary>
        private static List<string> Rows(string page)
        {
            return Cells(page).Cast<Match>().Select(m => m.Groups[2].Value).ToList();
        }

        private static List<string> Ids(string page)
        {
            return Cells(page).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }
    }
}
