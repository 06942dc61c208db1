/*
 * Drives Backup.aspx over HTTP through Browser sessions on one Site shared by every test in the
 * class. Covers making and listing backups, refusing bad input, access to the database files,
 * restore, queries, paging, select-all and deletion. Because the Site is shared, backup files from
 * other tests stay in the folder, so counts are read from the folder instead of assumed. Names
 * reads the listed file names from a page, and File maps a name to its .db3 path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    public class BackupTests : IClassFixture<Site>
    {
        private readonly Site site;
        public BackupTests(Site site) { this.site = site; }

        private static List<string> Names(string html)
        {
            // Only cells whose text begins with db match, so the backup named 周报 is not in this
            // list and is checked against the raw HTML instead.
            return Regex.Matches(html, "<td>(db\\w+)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        private static string Backup(Browser b, string name)
        {
            return b.Post(new Dictionary<string, string> { { "TextBoxFileName", name }, { "ButtonBackup", "备份" } });
        }

        private string File(string name) { return Path.Combine(site.Root, "backup", name + ".db3"); }

        [Fact]
        public void BackupIsListedAndItsRestoreIsReadAtOnce()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Backup.aspx");
            Assert.Contains("dbRestore", Names(Backup(b, "dbRestore")));
            Assert.True(System.IO.File.Exists(File("dbRestore")));
            Backup(b, "周报");
            Assert.Contains("<td>周报</td>", b.Get("Backup.aspx"));
            System.IO.File.Delete(File("周报"));
            Browser anyone = new Browser(site);
            foreach (string path in new[] { "db/db.db3", "backup/dbRestore.db3", "db/schema.sql" })
            {
                anyone.Get(path);
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, anyone.Status);
            }
            site.Sqlite("update Staff set name='改名' where sdid=1");
            Assert.Contains("改名", site.Login("0001", "admin123").Get("index.aspx"));
            // The restore argument is a grid row index, taken here as the position of dbRestore
            // among the listed names.
            int row = Names(b.Get("Backup.aspx")).IndexOf("dbRestore");
            Assert.Contains("还原成功", b.PostBack("GridViewBackup", "restore$" + row));
            // A new login reads the restored data right away: the admin name is back and the
            // direct change is gone.
            string frame = site.Login("0001", "admin123").Get("index.aspx");
            Assert.Contains("管理员", frame);
            Assert.DoesNotContain("改名", frame);
        }

        [Fact]
        public void MistakesGiveTheirMessages()
        {
            Browser m = site.Login("0002", "manager123");
            Assert.Equal("<script>window.location.href='index.aspx'</script>", m.Get("Backup.aspx"));
            Browser b = site.Login("0001", "admin123");
            m.Html = b.Get("Backup.aspx"); // the admin's page, left open where the manager signs in
            Backup(m, "dbManager");
            // No file is written, so the backup is refused for the manager even though the form
            // came from the admin's page.
            Assert.False(System.IO.File.Exists(File("dbManager")));
            Assert.Contains("请输入备份文件名！", Backup(b, " "));
            Assert.Contains("备份文件名不能包含路径！", Backup(b, "db2024/12/11"));
            Assert.Contains("覆盖原始数据库文件", Backup(b, "DB"));
            Backup(b, "dbTwice");
            Assert.Contains("已存在相同文件名的备份文件，请修改！", Backup(b, "dbTwice"));
            Assert.Contains("请输入查询起始时间！", b.Post(new Dictionary<string, string> { { "dateTime2", "2030-01-01" }, { "ButtonQuery", "查询" } }));
            Assert.Contains("请输入查询截止时间！", b.Post(new Dictionary<string, string> { { "dateTime1", "2020-01-01" }, { "ButtonQuery", "查询" } }));
            Assert.Contains("请勾选至少一条记录再删除！", b.Post(new Dictionary<string, string> { { "ButtonDelete", "删除" } }));
        }

        [Fact]
        public void QueriesPagesSelectsAllAndDeletesFiles()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("Backup.aspx");
            System.IO.File.SetLastWriteTime(Path.Combine(site.Root, "db", "db.db3"), DateTime.Now.AddDays(-1));
            for (int i = 0; i < 11; i++) Backup(b, "dbPage" + i);
            // The count includes backups left by other tests, and the expectations below are
            // worked out from it. The second-page check needs between 11 and 20 files.
            int count = Directory.GetFiles(Path.Combine(site.Root, "backup")).Length;
            Assert.Equal(10, Names(b.Get("Backup.aspx")).Count);
            Assert.Equal(count - 10, Names(b.PostBack("GridViewBackup$ctl13$ctl03")).Count);
            // The drop-down's ctl number depends on how many rows the second page holds, so it is
            // derived from count. With 13 files the name is
            // GridViewBackup$ctl06$DropDownListPageSize, and "00" pads single digits.
            string size = "GridViewBackup$ctl" + (count - 7).ToString("00") + "$DropDownListPageSize";
            string page = b.PostBack(size, "", new Dictionary<string, string> { { size, "20" } });
            Assert.Equal(count, Names(page).Count);
            page = b.PostBack("GridViewBackup$ctl01$CheckBoxSelectAll", "", new Dictionary<string, string> { { "GridViewBackup$ctl01$CheckBoxSelectAll", "on" } });
            // The box on each row, plus the select-all box in the header.
            Assert.Equal(count + 1, Regex.Matches(page, "checked=\"checked\"").Count);
            Func<string, string, List<string>> query = (from, to) => Names(b.Post(new Dictionary<string, string> { { "dateTime1", from }, { "dateTime2", to }, { "ButtonQuery", "查询" } }));
            // An end date of today leaves out backups made today, so the end date is read as the
            // start of that day.
            Assert.Empty(query("2020-01-01", DateTime.Now.ToString("yyyy-MM-dd")));
            Assert.Equal(count, query(DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")).Count); // the times they were made
            page = b.Get("Backup.aspx");
            string name = Names(page)[1];
            page = b.Post(new Dictionary<string, string> { { "GridViewBackup$ctl03$CheckBox1", "on" }, { "ButtonDelete", "删除" } });
            Assert.DoesNotContain(name, Names(page));
            Assert.False(System.IO.File.Exists(File(name)));
            Assert.Equal(count - 1, Names(b.Get("Backup.aspx")).Count);
        }
    }
}
