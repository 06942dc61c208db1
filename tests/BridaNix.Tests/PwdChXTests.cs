/*
 * Checks the password-change page PwdChX.aspx. A correct change replaces the stored sign and what
 * the login accepts, while each invalid entry returns its own message and leaves the stored sign
 * alone. The class has its own Site, so the changed password of 0003 does not carry over to other
 * test classes. Change posts the three password boxes and the OK button over the page last
 * fetched.
 */
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace BridaNix.Tests
{
    public class PwdChXTests : IClassFixture<Site>
    {
        private readonly Site site;
        public PwdChXTests(Site site) { this.site = site; }

        private static string Change(Browser b, string oldPwd, string newPwd, string confirm)
        {
            return b.Post(new Dictionary<string, string> { { "txtOldPwd", oldPwd }, { "txtNewPwd", newPwd },
                { "txtNewPwdConfirm", confirm }, { "ButtonOk", "确定" } });
        }

        [Fact]
        public void NewPasswordLogsInAndTheOldOneNoLonger()
        {
            Browser b = site.Login("0003", "staff123");
            // With the matching query string the response does not begin with -1, which is what a
            // mismatched one returns in the next test.
            Assert.DoesNotContain("-1", b.Get("PwdChX.aspx?3").Substring(0, 5));
            string page = Change(b, "staff123", "newpass1", "newpass1");
            Assert.Contains("alert('密码已更改')", page);
            Assert.Contains("window.open(\"Default.aspx\")", page);
            // The stored value is GetSign of the new password, read from R_Staff for work number
            // 0003.
            Assert.Equal(new Utils().GetSign("newpass1"), site.Scalar("select pwdSign from R_Staff where gz='0003'"));
            // Login asserts a 302 redirect, so this step fails if the new password is refused.
            site.Login("0003", "newpass1");
            Browser old = new Browser(site);
            old.Get("Default.aspx");
            // A fresh browser posting the old password gets a 200 page instead of that redirect,
            // meaning the login is refused.
            old.Post(new Dictionary<string, string> { { "txtUser", "0003" }, { "txtPwd", "staff123" }, { "inputRandomCode", "ABCD" },
                { "CheckRandomCodeResponse", "1" }, { "ButtonLogin", "登录" } });
            Assert.Equal(HttpStatusCode.OK, old.Status);
        }

        [Fact]
        public void EachMistakeGivesItsMessageAndCancelClearsTheFields()
        {
            Browser b = site.Login("0002", "manager123");
            // Account 0002 opening the page with query string 1 gets a body that starts with -1.
            Assert.StartsWith("-1", b.Get("PwdChX.aspx?1"));
            Assert.Contains("请输入原密码", Change(b, "", "abcdef", "abcdef"));
            Assert.Contains("请输入新密码", Change(b, "manager123", "", ""));
            // Five characters is too short and seventeen too long, so accepted lengths run from 6
            // to 16.
            Assert.Contains("新密码长度不能少于6", Change(b, "manager123", "abcde", "abcde"));
            Assert.Contains("新密码长度不能多于16", Change(b, "manager123", new string('a', 17), new string('a', 17)));
            Assert.Contains("确认密码不正确", Change(b, "manager123", "abcdef", "abcdeg"));
            Assert.Contains("原密码不正确", Change(b, "wrong1", "abcdef", "abcdef"));
            // None of the refused attempts changed the stored sign.
            Assert.Equal(new Utils().GetSign("manager123"), site.Scalar("select sign from Staff where sdid=2"));
            // Cancel is posted with values in two boxes, and the returned form must not echo them
            // back.
            string page = b.Post(new Dictionary<string, string> { { "txtOldPwd", "x" }, { "txtNewPwd", "abcdef" }, { "ButtonCancel", "取消" } });
            Assert.DoesNotContain("value=\"abcdef\"", page);
            Assert.DoesNotContain("value=\"x\"", page);
        }
    }
}
