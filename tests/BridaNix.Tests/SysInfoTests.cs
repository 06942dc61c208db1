/*
 * Exercises the system-information page through a shared site fixture whose trial start is moved
 * back by an SQL statement passed to the Site base constructor. TrialSite moves it back ten days
 * and ExpiredSite thirty-one. SysInfoTests covers the notice shown to non-admins, saving the
 * announcement, the request code and uploading a register file. ExpiredTrialTests checks that
 * licensed pages fail once the trial is over. Each test logs in afresh through the fixture's
 * Login, drives pages with Browser Get and Post, and reads results from the returned HTML, the
 * database or the fixture's Root folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace BridaNix.Tests
{
    /// <summary>A site whose trial started ten days ago.</summary>
    public class TrialSite : Site
    {
        /// <summary>
        /// The assertions expecting twenty days of trial left rest on this ten-day offset, so the
        /// two numbers must change together.
        /// </summary>
        public TrialSite() : base("update additional set value=datetime('now','localtime','-10 days') where item='TrialStart'") { }
    }

    /// <summary>A site whose trial has ended.</summary>
    public class ExpiredSite : Site
    {
        /// <summary>
        /// Thirty-one days back is what makes ExpiredTrialTests see the trial as ended.
        /// </summary>
        public ExpiredSite() : base("update additional set value=datetime('now','localtime','-31 days') where item='TrialStart'") { }
    }

    /// <summary>
    /// xUnit builds one TrialSite and shares it across every test in this class, so no test here
    /// may rely on state another test changes, such as the announcement text.
    /// </summary>
    public class SysInfoTests : IClassFixture<TrialSite>
    {
        private readonly Site site;
        public SysInfoTests(TrialSite site) { this.site = site; }

        private static string Alert(string html)
        {
            // Returns the text of the first alert('...') call in the page; with no alert the match
            // fails and its group value is an empty string.
            return Regex.Match(html, @"alert\('([^']*)'\)").Groups[1].Value;
        }

        [Fact]
        public void HomeOpensWithTheNoticeForNonAdminsOnly()
        {
            Assert.DoesNotContain("重复刷新页面", site.Login("0001", "admin123").Get("Home.aspx"));
            Assert.Contains("重复刷新页面", site.Login("0003", "staff123").Get("Home.aspx"));
            Browser staff = site.Login("0003", "staff123");
            // A non-admin asking for SysInfo.aspx gets the notice text as the whole response body
            // instead of the page.
            Assert.Equal("重复刷新页面，速度过快。<br />重复刷新页面是数据库访问频率加快，速度过快是前端点击过快。<br />请稍候再做请求。", staff.Get("SysInfo.aspx"));
            // With the admin's form and state in hand, the staff browser's save is checked against
            // the signed-in user and not against the form it posts.
            staff.Html = site.Login("0001", "admin123").Get("SysInfo.aspx"); // the admin's page, left open where the staff member signs in
            staff.Post(new Dictionary<string, string> { { "TextAreaAnnouncement", "员工改的公告" }, { "ButtonSubmit", "保存公告" } });
            Assert.NotEqual("员工改的公告", site.Scalar("select text from additional where item='announcement'"));
        }

        [Fact]
        public void SavedAnnouncementIsShownOnTheLoginPage()
        {
            Browser b = site.Login("0001", "admin123");
            // Before any save, the default announcement is rendered as the textarea content.
            Assert.Contains("欢迎使用 BridaNix 内部网。</textarea>", b.Get("SysInfo.aspx"));
            Assert.Equal("公告已保存", Alert(b.Post(new Dictionary<string, string> { { "TextAreaAnnouncement", "明天停电" }, { "ButtonSubmit", "保存公告" } })));
            // A fresh Browser with no login fetches Default.aspx, so the saved text reaches
            // visitors who are not signed in.
            Assert.Contains("明天停电", new Browser(site).Get("Default.aspx"));
        }

        [Fact]
        public void RequestCodeIsTheSameOnEveryClick()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("SysInfo.aspx");
            // The code is read from the value attribute of the RegisterId input in the postback
            // response.
            string code = Regex.Match(b.Post(new Dictionary<string, string> { { "GenerateRequestCode", "x" } }), "id=\"RegisterId\"[^>]*value=\"([^\"]+)\"").Groups[1].Value;
            // Six groups of four uppercase hex digits, joined by hyphens.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){5}$", code);
            // A second click must render the same value, so the test fails if the code changes
            // between clicks.
            Assert.Contains("value=\"" + code + "\"", b.Post(new Dictionary<string, string> { { "GenerateRequestCode", "x" } }));
        }

        [Fact]
        public void RegisterChecksTheFileSavesItAndStaysInTrial()
        {
            Browser b = site.Login("0001", "admin123");
            Assert.Contains("未激活，试用期剩余20天", b.Get("SysInfo.aspx"));
            Dictionary<string, string> register = new Dictionary<string, string> { { "ButtonRegister", "注册" } };
            // Posting the upload field with no file name and no bytes is the case where no file
            // was chosen.
            Assert.Equal("请选择注册文件", Alert(b.Post(register, "FileUploadRegisterFile", "", new byte[0])));
            // A wrong extension is refused; StartsWith lets the message carry more detail after
            // this prefix.
            Assert.StartsWith("注册文件格式不正确", Alert(b.Post(register, "FileUploadRegisterFile", "a.txt", new byte[] { 1 })));
            string page = b.Post(register, "FileUploadRegisterFile", "site.lic", System.Text.Encoding.UTF8.GetBytes("CompanyName=X\nsign=AAAA"));
            Assert.Equal("注册文件已上传", Alert(page));
            // The upload is kept under its own name in the license folder of the site's Root.
            Assert.True(File.Exists(Path.Combine(site.Root, "license", "site.lic")));
            // A file whose sign does not verify is still stored, but the page stays in trial with
            // twenty days left.
            Assert.Contains("未激活，试用期剩余20天", page);
        }
    }

    public class ExpiredTrialTests : IClassFixture<ExpiredSite>
    {
        private readonly Site site;
        public ExpiredTrialTests(ExpiredSite site) { this.site = site; }

        [Fact]
        public void LicensedPagesRefuseAfterTheTrial()
        {
            Browser b = site.Login("0001", "admin123");
            b.Get("index.aspx");
            // After the trial, index.aspx answers with status 500 and the body of SysInfo.aspx
            // names a LicenseException.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, b.Status);
            Assert.Contains("LicenseException", b.Get("SysInfo.aspx"));
        }
    }
}
