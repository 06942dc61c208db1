/*
 * Tests the batch upload page Upld12.aspx, opened with an application id in the query string,
 * against a shared Site fixture. Uploads are workbooks built by Site.Workbook with the fixed
 * Header columns. The page checks each row, stores good rows in FieldList_1 under a batch row in
 * FieldList, and reports bad rows by their data-row number. Other tests seed FieldList batches
 * directly, then query them by date range, edit, delete, page and select them in the
 * GridViewRecord grid, whose generated control names Name finds in the returned HTML. Open logs in
 * and requires status 200 before a test posts anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class Upld12Tests : IClassFixture<Site>
    {
        /// <summary>
        /// Five fixed columns followed by the two test points of template 1.
        /// </summary>
        private static readonly string[] Header = { "Department", "TestDate", "Ws", "Week", "TestPhase", "PH", "Turbidity" };
        private readonly Site site;
        public Upld12Tests(Site site) { this.site = site; }

        [Fact]
        public void OpensForTheOwnApplicationIdWithTheTemplates()
        {
            Browser b = site.Login("0001", "admin123");
            // Id 2 is the one the manager account opens below; the admin asking for it gets only
            // the error text.
            Assert.Equal("Authentication Error.", b.Get("Upld12.aspx?2"));
            string page = b.Get("Upld12.aspx?1");
            Assert.DoesNotContain("Authentication Error.", page);
            // The template list offers 水质监测 with value 1.
            Assert.Contains("value=\"1\">水质监测</option>", page);
        }

        [Fact]
        public void UploadsTheGoodRowsReportsTheBadOnesAndListsTheBatch()
        {
            Browser b = Open("0001", "admin123", "1");
            Assert.Contains("Please Select the Excel file!", b.Post(new Dictionary<string, string> { { "ButtonWesTbUpload", "上传" } }));
            // Three rows: a good one, one whose week is x, and a second good row under another
            // date.
            byte[] book = Site.Workbook(Header, new[] { "DEV1", "2024-05-01", "开发一组", "3", "1", "7.1", "5" },
                new[] { "RD", "2024-05-01", "研发部", "x", "1", "7.2", "6" }, new[] { "RD", "2024-05-02", "研发部", "3", "1", "7.3", "5" });
            // A .txt name is refused like a missing file, even though it carries workbook bytes.
            Assert.Contains("Please Select the Excel file!", b.Post(new Dictionary<string, string> { { "ButtonWesTbUpload", "上传" } },
                "FileUploadWesTb", "BatchA.txt", book));
            string page = Upload(b, "BatchA", book);
            // Row numbers in the warnings count data rows from 1, so the row whose week is x is
            // Line2.
            Assert.Contains("Warning:Line2Week is not an interger", page);
            // The new batch name shows up on the list's last page.
            Assert.Contains(">BatchA</a>", b.PostBack(Name(page, "LinkButtonLast")));
            // The batch row records application 1, template 1 and the note posted with the upload.
            Assert.Equal("1|1|备注", string.Join("|", site.Query("select ApplicationId, TemplateId, Note from FieldList where BatchName='BatchA'")
                .Rows[0].ItemArray));
            Assert.Equal(1L, site.Scalar("select count(*) from FieldList_1 where Department='DEV1' and Week=3 and PH='7.1'"));
            // The two good rows are joined to the batch through FieldListId.
            Assert.Equal(2L, site.Scalar("select count(*) from FieldList_1 r join FieldList b on b.FieldListId = r.FieldListId where BatchName='BatchA'"));
            Assert.Equal(0L, site.Scalar("select count(*) from FieldList_1 where PH='7.2'"));
            // The batch link points to upload/ followed by a fourteen-digit stamp, and fetching it
            // must return the exact uploaded bytes.
            string href = Regex.Match(b.Get("Upld12.aspx?1"), @"href='(upload/\d{14}\.xlsx)'>BatchA<").Groups[1].Value;
            b.Get(href);
            Assert.Equal(book, b.Body);
        }

        [Fact]
        public void ManagerUploadsOnlyWithinTheirDepartmentsAndSeesOnlyTheirBatches()
        {
            // Seeds a batch the manager did not upload, which the manager's list must not show.
            site.Sqlite("insert into FieldList values (900, 1, null, '管理员批', 1, '2024-06-01 08:00:00', '')");
            Browser b = Open("0002", "manager123", "2");
            // Six rows, each after the first breaking one rule: a department the manager lacks, an
            // unknown code, a slash-separated date, a Ws that does not match its code, and a
            // non-integer phase.
            string page = Upload(b, "MgrBatch", Site.Workbook(Header, new[] { "RD", "2024-05-01", "研发部", "4", "2", "7", "1" },
                new[] { "MKT", "2024/05/01", "市场部", "4", "2", "7", "1" }, new[] { "XX", "2024-05-01", "研发部", "4", "2", "7", "1" },
                new[] { "RD", "2024/01/01", "研发部", "4", "2", "7", "1" }, new[] { "DEV1", "2024-05-01", "研发部", "4", "2", "7", "1" },
                new[] { "RD", "2024-05-01", "研发部", "4", "x", "7", "1" }));
            Assert.Contains(@"Line2You don\'t have authority to insert \'市场部\'", page);
            Assert.Contains("Line3There is no such department in the Department Table.", page);
            Assert.Contains("Line4TestDate is not in Mongon DateTime Format.", page);
            Assert.Contains("Line5There is no such Ws in the Department Table.", page);
            Assert.Contains("Line6TestPhase is not an interger", page);
            // Only the first row is stored.
            Assert.Equal(1L, site.Scalar("select count(*) from FieldList_1 where Department='RD' and Week=4"));
            page = b.Get("Upld12.aspx?2");
            Assert.Contains(">MgrBatch</a>", page);
            Assert.DoesNotContain("管理员批", page);
        }

        [Fact]
        public void QueriesEditsAndDeletesBatches()
        {
            // The first batch's upload time, written as fourteen digits, names the file created
            // next, which its link must point to and its delete must remove.
            site.Sqlite("insert into FieldList values (800, 1, null, 'E1', 1, '2025-03-02 08:00:00', 'n1'), (801, 1, null, 'E2', 1, '2025-03-03 08:00:00', '')");
            string file = Path.Combine(site.Root, "upload", "20250302080000.xlsx");
            File.WriteAllText(file, "x");
            Browser b = Open("0001", "admin123", "1");
            Assert.Contains("Please Select Time 1", Query(b, "", ""));
            Assert.Contains("Please Select Time2", Query(b, "2025-03-01", ""));
            // A range starting after E1's day leaves E1 out.
            Assert.DoesNotContain(">E1<", Query(b, "2025-03-03", "2025-03-31"));
            string page = Query(b, "2025-03-01", "2025-03-31");
            Assert.Equal(2, Regex.Matches(page, @"\$CheckBoxSelect""").Count);
            Assert.Contains("href='upload/20250302080000.xlsx'>E1<", page);
            Assert.Contains("Please select data to delete!", b.Post(new Dictionary<string, string> { { "ButtonDelete", "删除" } }));
            // Rows are listed newest first, so Edit$1 opens E1, whose controls sit under the ctl03
            // prefix that the update and the delete check box also use.
            page = b.PostBack("GridViewRecord", "Edit$1");
            page = b.PostBack("GridViewRecord", "Update$1", new Dictionary<string, string> {
                { Name(page, "TextBoxBatchName"), "E1改" }, { Regex.Match(page, @"GridViewRecord\$ctl03\$ctl\d+").Value, "新备注" } });
            Assert.Contains(">E1改</a>", page);
            Assert.Equal("E1改|新备注", string.Join("|", site.Query("select BatchName, Note from FieldList where FieldListId=800").Rows[0].ItemArray));
            // Checking E1's box by its row name and deleting removes the FieldList row and the
            // uploaded file.
            page = b.Post(new Dictionary<string, string> { { "ButtonDelete", "删除" }, { "GridViewRecord$ctl03$CheckBoxSelect", "on" } });
            Assert.DoesNotContain("E1改", page);
            Assert.Contains(">E2<", page);
            Assert.Null(site.Scalar("select 1 from FieldList where FieldListId=800"));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PagesSetsThePageSizeAndSelectsAll()
        {
            // Twelve batches, G1 to G12, on successive days; newest first at ten per page, page
            // one ends at G3 and page two holds G2 and G1.
            site.Sqlite(string.Join(";", Enumerable.Range(1, 12).Select(i =>
                "insert into FieldList values (" + (700 + i) + ", 1, null, 'G" + i + "', 1, '2025-02-" + i.ToString("00") + " 08:00:00', '')")));
            Browser b = Open("0001", "admin123", "1");
            string page = Query(b, "2025-02-01", "2025-02-28");
            Assert.Contains(">G3<", page);
            Assert.DoesNotContain(">G2<", page);
            page = b.PostBack(Name(page, "LinkButtonNext"));
            Assert.Contains(">G1<", page);
            Assert.DoesNotContain(">G3<", page);
            page = b.PostBack(Name(page, "DropDownListPageSize"), "", new Dictionary<string, string> { { Name(page, "DropDownListPageSize"), "5" } });
            // After the size is set to 5, going to page 1 shows five rows starting from G12.
            page = b.PostBack(Name(page, "DropDownListGo"), "", new Dictionary<string, string> { { Name(page, "DropDownListGo"), "1" } });
            Assert.Equal(5, Regex.Matches(page, @"\$CheckBoxSelect""").Count);
            Assert.Contains(">G12<", page);
            page = b.PostBack(Name(page, "CheckBoxSelectAll"), "", new Dictionary<string, string> { { Name(page, "CheckBoxSelectAll"), "on" } });
            // Six checked boxes: the five rows plus the select-all box itself.
            Assert.Equal(6, Regex.Matches(page, "checked=\"checked\"").Count);
        }

        private Browser Open(string user, string password, string id)
        {
            Browser b = site.Login(user, password);
            b.Get("Upld12.aspx?" + id);
            Assert.Equal(HttpStatusCode.OK, b.Status);
            return b;
        }

        private static string Upload(Browser b, string batch, byte[] book)
        {
            // The file name is built from the batch name, which becomes the batch's name in the
            // list.
            return b.Post(new Dictionary<string, string> { { "ButtonWesTbUpload", "上传" }, { "TextAreaNote", "备注" } },
                "FileUploadWesTb", batch + ".xlsx", book);
        }

        private static string Query(Browser b, string from, string to)
        {
            return b.Post(new Dictionary<string, string> { { "ButtonQuery", "查询" }, { "dateTime1", from }, { "dateTime2", to } });
        }

        private static string Name(string page, string control)
        {
            // Returns the first full generated name of the control, or an empty string when it is
            // absent.
            return Regex.Match(page, @"GridViewRecord\$ctl\d+\$" + control).Value;
        }
    }
}
