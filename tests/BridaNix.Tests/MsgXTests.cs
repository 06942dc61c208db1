/*
 * Exercises the message page MsgX.aspx through Browser sessions. All tests in the class share one
 * Site, so rows one test inserts can appear in another test's list. The private helpers scrape the
 * rendered GridView for three things: message ids in page order, the ctlNN control prefix of a
 * given row, and the full name of a pager or header control. Each test logs in and opens the page
 * with the query string 1, 2 or 3 that matches the account. It then posts buttons or __doPostBack
 * targets and checks both the returned HTML and the database through Site.Query and Site.Scalar.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class MsgXTests : IClassFixture<Site>
    {
        private readonly Site site;
        public MsgXTests(Site site) { this.site = site; }

        /// <summary>
        /// Reads the number in the cell right after each row's CheckBoxSelect input, which is the
        /// message ID column, in the order the rows are rendered. It returns an empty array when
        /// the grid shows no rows.
        /// </summary>
        private static string[] Ids(string html)
        {
            return Regex.Matches(html, "CheckBoxSelect\"[^>]*/></td><td>(\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>The row's control prefix (GridViewMessage$ctlNN) of the message with that id.</summary>
        private static string Row(string html, object id)
        {
            // Returns an empty string when that id is not on the current grid page. Callers append
            // $CheckBoxSelect or $LinkButtonView to the prefix to name that row's controls.
            return Regex.Match(html, "name=\"(GridViewMessage\\$ctl\\d+)\\$CheckBoxSelect\"[^>]*/></td><td>" + id + "</td>").Groups[1].Value;
        }

        private static string Field(string html, string name)
        {
            // Returns the first control whose name ends in the given suffix, so a pager or header
            // control is found without knowing its ctl number.
            return Regex.Match(html, "(GridViewMessage\\$ctl\\d+\\$" + name + ")").Groups[1].Value;
        }

        [Fact]
        public void AdminSeesAllAndTheTreeFiltersStaffSeeTheirOwnWithoutQueryAndFeedback()
        {
            Browser admin = site.Login("0001", "admin123");
            string page = admin.Get("MsgX.aspx?1");
            Assert.DoesNotContain("重复刷新页面", page);
            // Subset checks that 1, 2 and 3 are among the ids on the page; other ids may be listed
            // too.
            Assert.Subset(new HashSet<string>(Ids(page)), new HashSet<string> { "1", "2", "3" });
            Assert.Contains("ButtonQuery", page);
            // Tree node value 1 lists messages 2 and 3 but not 1, and node value 2 lists 1 but not
            // 2, so the two nodes split the list.
            string[] open = Ids(admin.PostBack("TreeViewMessage", "sel|1"));
            Assert.Contains("2", open); Assert.Contains("3", open); Assert.DoesNotContain("1", open);
            string[] answered = Ids(admin.PostBack("TreeViewMessage", "sel|2"));
            Assert.Contains("1", answered); Assert.DoesNotContain("2", answered);

            Browser staff = site.Login("0003", "staff123");
            page = staff.Get("MsgX.aspx?3");
            // Ids of 10 and above belong to rows that other tests insert into the shared database,
            // so only the seed rows are compared. The comparison is ordered: 3 comes before 1.
            Assert.Equal(new[] { "3", "1" }, Ids(page).Where(i => int.Parse(i) < 10));
            Assert.DoesNotContain("ButtonQuery", page);
            Assert.DoesNotContain("ButtonFeedbackOk", page);
            Assert.Contains(">查看</a>", page);
            // Opening the page with another user's number as the query string returns the warning
            // text instead of the list.
            Assert.Contains("重复刷新页面", staff.Get("MsgX.aspx?1"));
        }

        [Fact]
        public void QueryOnTheChosenField()
        {
            Browser admin = site.Login("0001", "admin123");
            admin.Get("MsgX.aspx?1");
            // Each call posts the query field, the search text and the query button over the last
            // page's hidden fields.
            System.Func<string, string[]> query = name => Ids(admin.Post(new Dictionary<string, string> { { "DropDownListQuery", "Name" }, { "TextBoxQuery", name }, { "ButtonQuery", "查询" } }));
            // A search text containing an apostrophe must give an empty list and status 200, not a
            // server error; the manager's name then finds 2 but not 3.
            Assert.Empty(query("O'Brien"));
            Assert.Equal(System.Net.HttpStatusCode.OK, admin.Status);
            string[] found = query("张经理");
            Assert.Contains("2", found);
            Assert.DoesNotContain("3", found);
        }

        [Fact]
        public void AddedMessageIsSavedWithItsTimeAndListedFirst()
        {
            Browser staff = site.Login("0002", "manager123");
            staff.Get("MsgX.aspx?2");
            // The add button opens a dialog pre-filled with the signed-in user's work number, name
            // and department.
            string dialog = staff.Post(new Dictionary<string, string> { { "ButtonAddMessage", "留言" } });
            Assert.Contains("<span id=\"LabelWorkNumber2\">0002</span>", dialog);
            Assert.Contains("<span id=\"LabelUserName2\">张经理</span>", dialog);
            Assert.Contains("<span id=\"LabelDepartment2\">研发部</span>", dialog);
            string page = staff.Post(new Dictionary<string, string> { { "TextAreaMessage", "会议室的投影仪坏了" }, { "ButtonAddMessageOk", "提交" } });
            Assert.Contains("alert('留言已保存')", page);
            // The newest row by ID is the one just added, and messageTime is stored as text in
            // yyyy-MM-dd HH:mm:ss form.
            var row = site.Query("select * from message order by ID desc limit 1").Rows[0];
            Assert.Equal("会议室的投影仪坏了", row["message"]);
            Assert.Equal("2", row["userID"].ToString());
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", (string)row["messageTime"]);
            // The new row heads the list. Its cell shows the first seven characters of the
            // nine-character text followed by ..., while the title attribute keeps the whole text.
            Assert.Equal(row["ID"].ToString(), Ids(page)[0]);
            Assert.Contains("title=\"会议室的投影仪坏了\">会议室的投影仪...", page);
        }

        [Fact]
        public void OpenedRowShowsItsDetailsAndTheAnswerIsSavedAndShown()
        {
            // Message 50 carries markup in its text, so the detail view can be checked for HTML
            // encoding.
            site.Sqlite("insert into message (ID, userID, messageTime, message) values (50, 3, '2024-06-01 08:00:00', '请开通<b>VPN</b>')");
            Browser admin = site.Login("0001", "admin123");
            string page = admin.Get("MsgX.aspx?1");
            // Client ids use underscores where control names use $, so the prefix is rewritten
            // before matching. Before it is answered, the row's view link is rendered red.
            Assert.Matches("id=\"" + Row(page, 50).Replace("$", "_") + "_LinkButtonView\"[^>]*color:Red", page);
            // Posting back the row's view link fills the detail labels, with the markup encoded
            // and the two feedback labels still empty.
            page = admin.PostBack(Row(page, 50) + "$LinkButtonView");
            foreach (string s in new[] { "LabelID\">50<", "LabelWorkNumber1\">0003<", "LabelUserName1\">李员工<", "LabelDepartment1\">开发一组<",
                "LabelMessage\">请开通&lt;b&gt;VPN&lt;/b&gt;<", "LabelMessageTime\">2024-06-01 08:00:00<", "LabelFeedback\"><", "LabelFeedbackTime\"><" })
                Assert.Contains(s, page);
            // Posting feedback stores the text and a time. The label then shows the same
            // feedbackTime string read back from the database, and the view link is no longer red.
            page = admin.Post(new Dictionary<string, string> { { "TextAreaFeedback", "已开通" }, { "ButtonFeedbackOk", "提交反馈" } });
            var row = site.Query("select * from message where ID=50").Rows[0];
            Assert.Equal("已开通", row["feedback"]);
            Assert.Contains("LabelFeedback\">已开通<", page);
            Assert.Contains("LabelFeedbackTime\">" + row["feedbackTime"] + "<", page);
            Assert.DoesNotMatch("id=\"" + Row(page, 50).Replace("$", "_") + "_LinkButtonView\"[^>]*color:Red", page);
        }

        [Fact]
        public void DeleteRunsTheAdminsCommandOnOthersMessagesAndDeletesOwnOnes()
        {
            // Both rows belong to user 3, so the admin deletes someone else's message and the
            // staff member deletes their own.
            site.Sqlite("insert into message (ID, userID, messageTime, message) values (60, 3, '2024-06-02 08:00:00', 'a'), (61, 3, '2024-06-02 09:00:00', 'b')");
            Browser admin = site.Login("0001", "admin123");
            admin.Get("MsgX.aspx?1");
            Assert.Contains("alert('请选择要删除的留言')", admin.Post(new Dictionary<string, string> { { "ButtonDeleteMessage", "删除" } }));
            string page = admin.Post(new Dictionary<string, string> { { Row(admin.Html, 60) + "$CheckBoxSelect", "on" }, { "ButtonDeleteMessage", "删除" } });
            Assert.DoesNotContain("60", Ids(page));
            Assert.DoesNotContain("60", Ids(admin.Get("MsgX.aspx?1")));
            // The admin's delete hides the row only from the admin. The row stays in the table
            // with adminDeleted set to 1, and its owner still sees it below.
            Assert.Equal("1", site.Scalar("select adminDeleted from message where ID=60").ToString());

            Browser staff = site.Login("0003", "staff123");
            page = staff.Get("MsgX.aspx?3");
            Assert.Contains("60", Ids(page));
            page = staff.Post(new Dictionary<string, string> { { Row(page, 61) + "$CheckBoxSelect", "on" }, { "ButtonDeleteMessage", "删除" } });
            Assert.DoesNotContain("61", Ids(page));
            // An owner's delete removes the row, so Scalar returns null for the empty result.
            Assert.Null(site.Scalar("select ID from message where ID=61"));
        }

        [Fact]
        public void PagingPageSizeAndSelectAll()
        {
            // The recursive query inserts IDs 1000 through 1011, twelve rows of user 2 with higher
            // IDs than the seed rows. The finally block removes them so the other tests in the
            // class see the seed list again.
            site.Sqlite("WITH RECURSIVE n(i) AS (SELECT 1000 UNION ALL SELECT i+1 FROM n WHERE i<1011) "
                + "INSERT INTO message (ID, userID, messageTime, message) SELECT i, 2, '2024-07-01 08:00:00', 'm' || i FROM n");
            try
            {
                Browser admin = site.Login("0001", "admin123");
                string page = admin.Get("MsgX.aspx?1");
                Assert.Equal(10, Ids(page).Length);
                // With the default page size of 10 and the newest first, page one holds 1011 down
                // to 1002, so the next page starts at 1001.
                Assert.Equal("1001", Ids(admin.PostBack(Field(page, "LinkButtonNext")))[0]);
                string size = Field(admin.Html, "DropDownListPageSize");
                // The page-size list posts back as its own event target with the new value. At
                // five per page the grid stays on page two, which holds 1006 down to 1002.
                page = admin.PostBack(size, "", new Dictionary<string, string> { { size, "5" } });
                Assert.Equal(new[] { "1006", "1005", "1004", "1003", "1002" }, Ids(page));
                string go = Field(page, "DropDownListGo");
                // Page three at five per page starts at 1001.
                Assert.Equal("1001", Ids(admin.PostBack(go, "", new Dictionary<string, string> { { go, "3" } }))[0]);
                // The header's select-all box sits in grid row ctl01. Checking it gives six
                // checked boxes: the five rows plus the header box.
                page = admin.PostBack("GridViewMessage$ctl01$CheckBoxSelectAll", "", new Dictionary<string, string> { { "GridViewMessage$ctl01$CheckBoxSelectAll", "on" } });
                Assert.Equal(6, Regex.Matches(page, "type=\"checkbox\"[^>]*checked").Count);
            }
            finally { site.Sqlite("delete from message where ID >= 1000"); }
        }
    }
}
