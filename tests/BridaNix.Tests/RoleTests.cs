/*
 * Tests the rights page Role.aspx. It shows the selected department's right codes in GridViewRole1
 * and the codes offered for adding in GridViewRole2. Rows are addressed by control names: ctl01 is
 * the header row, as the select-all box names show, and data rows follow as ctl02, ctl03 and so
 * on. The table xwsl_Role is checked through Rights. Codes splits the page at GridViewRole2, so it
 * needs a page that contains that grid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class RoleTests : IClassFixture<Site>
    {
        private readonly Site site;
        public RoleTests(Site site) { this.site = site; }

        /// <summary>The right codes shown in grid 1 or grid 2.</summary>
        private static string[] Codes(string html, int grid)
        {
            // Grid 1 is everything before GridViewRole2's id and grid 2 everything after. When
            // that id is missing, IndexOf gives -1 and Substring throws.
            int i = html.IndexOf("id=\"GridViewRole2\"");
            return Regex.Matches(grid == 1 ? html.Substring(0, i) : html.Substring(i), "<td>(A\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private string Rights(string xm)
        {
            // Returns the department's codes joined in Code order, such as A02,A09, or an empty
            // string when it has none.
            return string.Join(",", site.Query("select Code from xwsl_Role where xm='" + xm + "' order by Code").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void AddsAndRemovesTheCheckedRightsOfTheSelectedDepartment()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Role.aspx?1");
            // Selecting tree node 0_0 shows that department's rights A01 and A09 in grid 1.
            Assert.Equal(new[] { "A01", "A09" }, Codes(b.PostBack("TreeViewRole", "sel|0_0"), 1));
            // The second data row of grid 2 holds A02 and the first of grid 1 holds A01, so adding
            // the one and deleting the other leaves A02 and A09.
            string page = b.Post(new Dictionary<string, string> { { "GridViewRole2$ctl03$CheckBoxSelect2", "on" }, { "ButtonAddRole", "添加" } });
            Assert.Equal(new[] { "A01", "A02", "A09" }, Codes(page, 1));
            page = b.Post(new Dictionary<string, string> { { "GridViewRole1$ctl02$CheckBoxSelect1", "on" }, { "ButtonDeleteRole", "删除" } });
            Assert.Equal(new[] { "A02", "A09" }, Codes(page, 1));
            Assert.Equal("A02,A09", Rights("研发部"));
            // The rows of xm 'BaiGuo' stay at twelve. count(*) comes back as a long, hence 12L.
            Assert.Equal(12L, site.Scalar("select count(*) from xwsl_Role where xm='BaiGuo'"));
        }

        [Fact]
        public void MistakesGiveTheirMessages()
        {
            Browser m = site.Login("0002", "manager123");
            // A manager opening the page gets just -1.
            Assert.Equal("-1", m.Get("Role.aspx?1"));
            Browser b = site.Login("0001", "admin123");
            b.Get("Role.aspx?1");
            m.Html = b.PostBack("TreeViewRole", "sel|0_0"); // the admin's page, left open where the manager signs in
            // The manager posts the admin's view state, yet adding the third grid-2 row still does
            // not reach the table.
            m.Post(new Dictionary<string, string> { { "GridViewRole2$ctl04$CheckBoxSelect2", "on" }, { "ButtonAddRole", "添加" } });
            Assert.DoesNotContain("A03", Rights("研发部"));
            b.Get("Role.aspx?1");
            // After a fresh Get, adding the first grid-2 row is refused for the current
            // department. Posting either button with nothing checked gives that button's own
            // message.
            Assert.Contains("此权限不能添加到当前部门", b.Post(new Dictionary<string, string> { { "GridViewRole2$ctl02$CheckBoxSelect2", "on" }, { "ButtonAddRole", "添加" } }));
            Assert.Contains("请选择要添加的权限", b.Post(new Dictionary<string, string> { { "ButtonAddRole", "添加" } }));
            Assert.Contains("请选择要删除的权限", b.Post(new Dictionary<string, string> { { "ButtonDeleteRole", "删除" } }));
            // None of these attempts gave 开发一组 any right.
            Assert.Equal("", Rights("开发一组"));
        }

        [Fact]
        public void QueriesPagesAndSelectsAll()
        {
            Browser b = site.Login("0001", "admin123");
            // Grid 1 shows ten codes per page by default.
            Assert.Equal(10, Codes(b.Get("Role.aspx?1"), 1).Length);
            // This target sits in grid 1's pager row and brings up the second page, which holds
            // the remaining two of the twelve codes.
            Assert.Equal(new[] { "A11", "A12" }, Codes(b.PostBack("GridViewRole1$ctl13$ctl02"), 1));
            // Setting grid 2's page-size list to 5 shows five codes.
            Assert.Equal(5, Codes(b.PostBack("GridViewRole2$ctl13$DropDownListPageSize2", "", new Dictionary<string, string> { { "GridViewRole2$ctl13$DropDownListPageSize2", "5" } }), 2).Length);
            string page = b.PostBack("GridViewRole2$ctl01$CheckBoxSelectAll2", "", new Dictionary<string, string> { { "GridViewRole2$ctl01$CheckBoxSelectAll2", "on" } });
            // Only grid 2's part of the page is counted: five row boxes plus its header box.
            Assert.Equal(6, Regex.Matches(page.Substring(page.IndexOf("id=\"GridViewRole2\"")), "checked=\"checked\"").Count);
            // A name query on grid 2 matches part of the right names. One text gives A05 and A10,
            // the other only A01.
            page = b.Post(new Dictionary<string, string> { { "DropDownListQuery2", "Name" }, { "TextBoxQuery2", "数据" }, { "ButtonQuery2", "查询" } });
            Assert.Equal(new[] { "A05", "A10" }, Codes(page, 2));
            page = b.Post(new Dictionary<string, string> { { "DropDownListQuery2", "Name" }, { "TextBoxQuery2", "登录" }, { "ButtonQuery2", "查询" } });
            Assert.Equal(new[] { "A01" }, Codes(page, 2));
        }
    }
}
