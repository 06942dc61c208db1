/*
 * Signs in through Default.aspx and checks the main frame and the rows the login page writes to
 * the login table. WaitForLogin polls because the row may appear after the response returns. Try
 * fills the form and reads the captcha from the page when the code should be right.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Xunit;

namespace BridaNix.Tests
{
    public class LoginTests : IClassFixture<Site>
    {
        private readonly Site site;
        public LoginTests(Site site) { this.site = site; }

        [Fact]
        public void GoodAccountLandsOnTheMainFrameWithItsNameAndIsRecorded()
        {
            Browser b = site.Login("13800000003", "staff123");
            string frame = b.Get("index.aspx");
            Assert.Contains("李员工", frame);
            Assert.Contains("Home.aspx", frame);
            Assert.DoesNotContain("LogX.aspx", frame);
            DataTable login = WaitForLogin("13800000003");
            Assert.Equal("1", login.Rows[0]["isSuccess"]);
            // A login by mobile number still records the staff member's work number.
            Assert.Equal("0003", login.Rows[0]["workNumber"]);
            Assert.Equal("127.0.0.1", login.Rows[0]["ip"]);
            Assert.Contains("本机", (string)login.Rows[0]["addrs"]);
            Assert.DoesNotContain("sign", b.Cookies.GetCookieHeader(new System.Uri(site.Url)));

            b = new Browser(site);
            // The forwarded header is taken as the client address, so the record shows the LAN
            // address instead of 127.0.0.1.
            b.Client.DefaultRequestHeaders.Add("X-Forwarded-For", "192.168.1.20");
            b.Get("Default.aspx");
            Try(b, "0002", "manager123", true);
            login = WaitForLogin("0002");
            Assert.Equal("192.168.1.20", login.Rows[0]["ip"]);
            Assert.Contains("局域网", (string)login.Rows[0]["addrs"]);
        }

        [Fact]
        public void EachMistakeGivesItsMessageAndIsRecordedAsFailed()
        {
            Browser b = new Browser(site);
            string page = b.Get("Default.aspx");
            Assert.Contains("欢迎使用 BridaNix 内部网。", page);
            Assert.Contains("账号或密码错误", Try(b, "0001", "wrong", true));
            Assert.Contains("验证码错误", Try(b, "0001", "admin123", false));
            Assert.Contains("请输入账号", Try(b, "", "admin123", true));
            Assert.Contains("您的账号已被禁用", Try(b, "0004", "staff123", true));
            Assert.Equal("0", WaitForLogin("0004").Rows[0]["isSuccess"]);
            // Polls for up to ten seconds for four failed rows. The wrong password, wrong code,
            // empty account and disabled account each leave one, and this class has its own Site.
            for (int i = 0; i < 100 && site.Query("select * from login where isSuccess='0'").Rows.Count < 4; i++) Thread.Sleep(100);
            Assert.Equal(4, site.Query("select * from login where isSuccess='0'").Rows.Count);
        }

        [Fact]
        public void AdminSeesTheAdminNavigation()
        {
            string frame = site.Login("0001", "admin123").Get("index.aspx");
            Assert.Contains("管理员", frame);
            Assert.Contains("LogX.aspx", frame);
            Assert.Contains("src=\"Home.aspx\"", frame);
        }

        // a wrong code is sent with the page's former "code matched" field set
        private static string Try(Browser b, string user, string pwd, bool codeOk)
        {
            return b.Post(new Dictionary<string, string> { { "txtUser", user }, { "txtPwd", pwd }, { "inputRandomCode", codeOk ? Browser.Code(b.Html) : "0000" },
                { "CheckRandomCodeResponse", "1" }, { "ButtonLogin", "登录" } });
        }

        private DataTable WaitForLogin(string user)
        {
            // Polls every 100 ms for up to ten seconds, newest first, so Rows[0] is the latest
            // attempt for that account.
            for (int i = 0; i < 100; i++)
            {
                DataTable t = site.Query("select * from login where user='" + user + "' order by id desc");
                if (t.Rows.Count > 0) return t;
                Thread.Sleep(100);
            }
            // After the wait, the result of one last unordered query is returned, and it may be
            // empty.
            return site.Query("select * from login where user='" + user + "'");
        }
    }
}
