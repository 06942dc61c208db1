/*
 * Login page. On first load it shows the title texts and the announcement from the title table. On
 * a click it checks the inputs and compares the typed code with Session["RandomCode"], which
 * NewRandomCode sets. It then validates the account through Auth using the password's sign; auth
 * values 1–3 get a cookie holding the account name, the sign kept in Session and a redirect. Each
 * attempt, successful or not, is logged by RecordLogin on a separate thread, which looks up an
 * address for the client IP through a configured URL and inserts a row into the login table.
 */
namespace BridaNix
{
    using System;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.UI;

    public class Default : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl title1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl title2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl announcement;
        protected System.Web.UI.HtmlControls.HtmlInputText txtUser;
        protected System.Web.UI.HtmlControls.HtmlInputPassword txtPwd;
        protected System.Web.UI.HtmlControls.HtmlInputText inputRandomCode;
        protected System.Web.UI.HtmlControls.HtmlGenericControl tips;
        protected System.Web.UI.WebControls.Button ButtonLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // 获取标题等信息的显示
                DataRow dr = new Data().Inquiry("select * from title").Tables[0].Rows[0];
                title1.InnerText = dr["title1"].ToString();
                title2.InnerText = dr["title2"].ToString();
                // The announcement goes into InnerHtml, so its stored markup renders; the titles
                // use InnerText and are shown as plain text.
                announcement.InnerHtml = dr["announcement"].ToString();
            }
        }

        protected void ButtonLogin_Click(object sender, EventArgs e)
        {
            string strUser = txtUser.Value;
            string strPwd = txtPwd.Value;
            string inputRandomCode = this.inputRandomCode.Value;
            // The typed code is uppercased, and stored codes hold only capitals and digits, so
            // input is effectively case-insensitive. With no code in Session the cast gives null
            // and the check fails.
            bool isCheckRandomCodeSuccess = inputRandomCode.ToUpper() == (string)Session["RandomCode"];

            if (strUser == "")
            {
                showTip("请输入账号！");
                RecordLogin(strUser, "0", null, null);
                return;
            }

            if (strPwd == "")
            {
                showTip("请输入密码！");
                RecordLogin(strUser, "0", null, null);
                return;
            }

            if (inputRandomCode == "")
            {
                showTip("请输入验证码！");
                RecordLogin(strUser, "0", null, null);
                return;
            }

            if (!isCheckRandomCodeSuccess)
            {
                showTip("验证码错误，请重新输入！");
                RecordLogin(strUser, "0", null, null);
                return;
            }

            // Only this sign is passed to Auth and kept in Session; the plain password is not
            // stored.
            string strPwdSign = new Utils().GetSign(strPwd);
            DataTable dt = new Auth().GetValidatedStaffTable(strUser, strPwdSign);
            if (dt.Rows.Count == 0)
            {
                showTip("账号或密码错误，请核对后输入。如有疑问，请联系管理员。");
                RecordLogin(strUser, "0", null, null);
                return;
            }
            //登录成功
            int auth = (int)dt.Rows[0]["auth"];
            string workNumber = (string)dt.Rows[0]["workNumber"];
            string department = (string)dt.Rows[0]["department"];
            HttpCookie usercookie = new HttpCookie("WesStaff");//初使化并设置Cookie的名称
            // Values 1–3 log in and 4–5 are refused. Any other value matches no case, so the click
            // ends with no tip and no log record.
            switch (auth)
            {
                case 1:
                case 2:
                case 3:
                    usercookie.Values.Add("user", strUser);//账号
                    Session["sign"] = strPwdSign;//签名只留在服务器端
                    Response.AppendCookie(usercookie);
                    RecordLogin(strUser, "1", workNumber, department);
                    // Redirect ends the response, so the break after it is not reached.
                    Response.Redirect("index.aspx");
                    break;
                case 4:
                case 5:
                    showTip("您的账号已被禁用，请联系管理员核实！");
                    RecordLogin(strUser, "0", null, null);
                    break;
            }
        }

        /// <summary>
        /// 页面每次显示时换一个验证码，记在Session中供登录时核对
        /// </summary>
        protected string NewRandomCode()
        {
            // 32 symbols without I, O, 0 or 1; four draws give 32^4 = 1,048,576 possible codes.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            Random random = new Random();
            string code = "";
            for (int i = 0; i < 4; i++) code += chars[random.Next(chars.Length)];
            // Each call replaces the stored code, so only the most recently issued code is
            // accepted.
            Session["RandomCode"] = code;
            return code;
        }

        private void showTip(string tips)
        {
            this.tips.InnerText = tips;
            // After any tip the client runs ChangeImageRandomCode to replace the code image.
            new Utils().ScriptExecute1(this.Page, "ChangeImageRandomCode()");
        }

        private static readonly object recordLock = new object();

        private void RecordLogin(string strUser, string isSuccess, string workNumber, string department)
        {
            // The forwarded-for header is preferred over REMOTE_ADDR. The IP is read here on the
            // request thread and handed to the worker thread as a plain value.
            string ip = (Request.ServerVariables["HTTP_X_FORWARDED_FOR"] == null) ? Request.ServerVariables["REMOTE_ADDR"] : Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            // Each record gets its own new thread, so the response doesn't wait for the lookup or
            // the insert. The static lock lets one write run at a time, so two inserts can't read
            // the same max(id).
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                lock (recordLock) WriteLoginRecord(strUser, isSuccess, workNumber, department, ip);
            })).Start();
        }

        private void WriteLoginRecord(string strUser, string isSuccess, string workNumber, string department, string ip)
        {
            string addrs;
            try
            {
                // 使用淘宝的 api http://ip.taobao.com/instructions.php
                addrs = GetResponseString(System.Configuration.ConfigurationManager.AppSettings["IpInfoUrl"] + Uri.EscapeDataString(ip), "utf-8");
                // The reply is split on tabs and fields 3, 4 and 5 are joined with '-'. For
                // example, "a\tb\tc\tX\tY\tZ" becomes "X-Y-Z". A failed request or too few fields
                // leaves the address empty.
                addrs = addrs.Split('\t')[3] + '-' + addrs.Split('\t')[4] + '-' + addrs.Split('\t')[5];
            }
            catch (Exception)
            {
                addrs = "";
            }
            string loginTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            try
            {
                DataTable dt = new Data().Inquiry("select max(id) from login").Tables[0];
                // An empty max(id) means the table has no rows and gives id 1; otherwise the id is
                // max + 1, so 41 becomes 42.
                int id = (dt.Rows[0][0].ToString()) == "" ? 1 : ((int)dt.Rows[0][0]) + 1;
                // Text values have quotes doubled by EscapeSql. A null workNumber or department
                // joins as an empty string.
                string strSql = "insert into login(id,user,workNumber,department,ip,addrs,loginTime,isSuccess) values("
                    + id + ",'" + EscapeSql(strUser) + "','" + EscapeSql(workNumber) + "','" + EscapeSql(department) + "','" + EscapeSql(ip) + "','" + EscapeSql(addrs) + "','" + loginTime + "','" + isSuccess + "')";
                new Data().Edit(strSql);
            }
            catch (Exception e2)
            {
                // Insert errors are caught here so they don't escape the worker thread.
                new Utils().WebMessageBox1(this.Page, e2.Message);
            }
        }

        private static string EscapeSql(string value)
        {
            // Null stays null; otherwise each single quote is doubled.
            return value == null ? null : value.Replace("'", "''");
        }

        public string GetResponseString(string url, string encoding)
        {
            WebRequest req = WebRequest.Create(url);
            req.Method = "GET";
            req.ContentType = "application/x-www-form-urlencoded";
            WebResponse response = req.GetResponse();
            Stream stream = response.GetResponseStream();
            // Encoding.GetEncoding throws on an unknown name, and WriteLoginRecord catches that
            // like any other lookup failure.
            StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding(encoding));
            string returnstr = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
            return returnstr;
        }
    }
}
