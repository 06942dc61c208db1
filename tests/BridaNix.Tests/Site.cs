/*
 * Starts the web site for one test class and drives it over HTTP. Site copies the site folder to a
 * fresh temporary directory and builds a new SQLite database from db/schema.sql plus optional SQL.
 * It then runs start.sh on a free loopback port and polls until Default.aspx answers; Dispose
 * stops the process group and removes the copy. Browser keeps the cookies, the last page name and
 * the last HTML, so Post and PostBack resend that page's hidden fields the way a browser posts a
 * WebForms form. Tests read and change the database directly with Query, Scalar and Sqlite while
 * the site runs, and Workbook builds .xlsx files to upload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaNix.Tests
{
    /// <summary>The real site (start.sh: nginx + fastcgi-mono-server4) over a fresh copy of site/ and a new database.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Holds the directory containing start.sh, found by walking up from the test binaries'
        /// directory.
        /// </summary>
        public static readonly string Repo = FindRepo();
        public readonly string Root;
        public readonly string Url;
        /// <summary>
        /// setsid makes this process a process-group leader, which Dispose relies on to stop
        /// everything start.sh launched in one signal.
        /// </summary>
        private readonly Process process;

        public Site() : this(null) { }

        /// <param name="prepare">runs SQL on the new database before the site starts</param>
        protected Site(string prepare)
        {
            // A new GUID per Site keeps each copy of the site apart from any other.
            Root = Path.Combine(Path.GetTempPath(), "bridanix-test-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Repo, "site"), Root);
            // Deleting every copied .db3 file makes schema.sql run against an empty database,
            // which SQLite creates on first open.
            foreach (string f in Directory.GetFiles(Root, "*.db3", SearchOption.AllDirectories)) File.Delete(f);
            Sqlite(File.ReadAllText(Path.Combine(Root, "db", "schema.sql")));
            if (prepare != null) Sqlite(prepare);
            // Binding to port 0 lets the system pick a free port. The listener is stopped so
            // start.sh can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            process = Process.Start(new ProcessStartInfo("setsid", "bash start.sh " + port + " " + Root)
            { WorkingDirectory = Repo, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Polls every 100 ms. Request errors are swallowed until more than 600 tries, at least
            // a minute of sleeps, and then the last one is rethrown.
            for (int i = 0; ; i++)
            {
                try { Browser b = new Browser(this); b.Get("Default.aspx"); if (b.Status == HttpStatusCode.OK) break; }
                catch (Exception) { if (i > 600) throw; }
                Thread.Sleep(100);
            }
        }

        public DataTable Query(string sql)
        {
            // Each call opens its own connection and loads all rows into a DataTable, so no reader
            // stays open on the file while the site runs.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(Root, "db", "db.db3") + ";Default Timeout=30"))
            {
                c.Open();
                DataTable t = new DataTable();
                using (SqliteCommand cmd = new SqliteCommand(sql, c)) t.Load(cmd.ExecuteReader());
                return t;
            }
        }

        public object Scalar(string sql)
        {
            DataTable t = Query(sql);
            // Returns null when there are no rows; otherwise it returns the raw first cell, so
            // count(*) comes back as a long.
            return t.Rows.Count == 0 ? null : t.Rows[0][0];
        }

        public void Sqlite(string sql)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(Root, "db", "db.db3")))
            {
                c.Open();
                // Takes SQL text with several statements, as schema.sql and Staff12Site's prepare
                // text are passed in one call.
                using (SqliteCommand cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A logged-in browser (demo accounts of the schema: 0001 admin123, 0002 manager123, 0003 staff123).</summary>
        public Browser Login(string user, string password)
        {
            Browser b = new Browser(this);
            b.Get("Default.aspx");
            // The login table's row count before the post is the baseline for the wait below.
            long records = Convert.ToInt64(Scalar("select count(*) from login"));
            // The captcha text is read from the page fetched just above, so this post must follow
            // that Get.
            b.Post(new Dictionary<string, string> { { "txtUser", user }, { "txtPwd", password }, { "inputRandomCode", Browser.Code(b.Html) },
                { "ButtonLogin", "登录" } });
            // A successful login answers with a redirect, which the browser does not follow.
            Assert.Equal(HttpStatusCode.Found, b.Status);
            // the login page records the login in the background
            for (int i = 0; i < 200 && Convert.ToInt64(Scalar("select count(*) from login")) == records; i++) Thread.Sleep(50);
            // The wait gives up after 200 polls of 50 ms, about ten seconds, and the browser is
            // returned either way.
            return b;
        }

        public void Dispose()
        {
            // The negative PID after -- signals the whole process group that setsid created.
            // Errors are ignored so the directory is still removed.
            try { Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit(); } catch (Exception) { }
            process.WaitForExit(10000);
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        /// <summary>A minimal .xlsx whose sheet Sheet1 holds the rows (inline strings; the first row is the header).</summary>
        public static byte[] Workbook(params string[][] rows)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing
            // writes the zip's central directory, so ToArray must come after the using block.
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                Action<string, string> add = (name, xml) =>
                {
                    // Each part is written as UTF-8 without a byte-order mark.
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(xml);
                };
                add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                add("xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                add("xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                StringBuilder sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
                // Row index r becomes sheet row r+1 and column c gets the letter 'A'+c, so the
                // third cell of the second row is C2; only single-letter columns A to Z are
                // produced. Cell text goes through HtmlEncode so <, & and quotes stay valid XML.
                for (int r = 0; r < rows.Length; r++)
                {
                    sheet.Append("<row r=\"" + (r + 1) + "\">");
                    for (int c = 0; c < rows[r].Length; c++)
                        sheet.Append("<c r=\"" + (char)('A' + c) + (r + 1) + "\" t=\"inlineStr\"><is><t>" + WebUtility.HtmlEncode(rows[r][c]) + "</t></is></c>");
                    sheet.Append("</row>");
                }
                add("xl/worksheets/sheet1.xml", sheet.Append("</sheetData></worksheet>").ToString());
            }
            return ms.ToArray();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // File.Copy is called without overwrite; the target directory is new, so names do not
            // clash.
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    /// <summary>Drives the pages as a browser does: keeps the cookies and the last page's form fields, posts back.</summary>
    public class Browser
    {
        private readonly Site site;
        public readonly HttpClient Client;
        public readonly CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// Holds the page last fetched with Get; Post and PostBack send to it.
        /// </summary>
        public string Page;
        /// <summary>
        /// Holds the last text/html response. A download such as the Excel export leaves it
        /// unchanged, so the next post still uses the form.
        /// </summary>
        public string Html;
        public HttpStatusCode Status;
        public byte[] Body;
        public string ContentType;

        public Browser(Site site)
        {
            this.site = site;
            // Redirects are not followed, so Login can see the 302. The cookie container carries
            // the session between requests.
            Client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            Client.Timeout = TimeSpan.FromMinutes(3);
        }

        public string Get(string page)
        {
            Page = page;
            // .Result blocks until the response has been read.
            return Read(Client.GetAsync(site.Url + page).Result);
        }

        /// <summary>Posts the last page back with its hidden fields, plus the given fields (a button's name, or __EVENTTARGET...).</summary>
        public string Post(Dictionary<string, string> fields, string fileField = null, string fileName = null, byte[] file = null)
        {
            // Given fields override hidden ones of the same name, and a null Html yields no hidden
            // fields.
            Dictionary<string, string> all = Hidden(Html);
            foreach (KeyValuePair<string, string> f in fields) all[f.Key] = f.Value;
            HttpContent content;
            if (fileField == null)
                content = new FormUrlEncodedContent(all);
            else
            {
                MultipartFormDataContent multipart = new MultipartFormDataContent();
                // Field and file names are quoted in each part, and a null file sends an empty
                // body.
                foreach (KeyValuePair<string, string> f in all) multipart.Add(new StringContent(f.Value, Encoding.UTF8), "\"" + f.Key + "\"");
                ByteArrayContent bytes = new ByteArrayContent(file ?? new byte[0]);
                bytes.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(bytes, "\"" + fileField + "\"", "\"" + (fileName ?? "") + "\"");
                content = multipart;
            }
            // Posts to Page, the page last fetched with Get.
            return Read(Client.PostAsync(site.Url + Page, content).Result);
        }

        /// <summary>Posts back as a control's __doPostBack(target, argument) does.</summary>
        public string PostBack(string target, string argument = "", Dictionary<string, string> fields = null)
        {
            // Copies the fields so the caller's dictionary stays unchanged, then sets the two
            // event fields.
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            all["__EVENTTARGET"] = target;
            all["__EVENTARGUMENT"] = argument;
            return Post(all);
        }

        /// <summary>The captcha code that the login page draws.</summary>
        public static string Code(string html)
        {
            // Returns an empty string when the page has no such script variable.
            return Regex.Match(html, "randomCode = \"(\\w+)\"").Groups[1].Value;
        }

        /// <summary>The hidden fields of a page (__VIEWSTATE, __EVENTVALIDATION, ...).</summary>
        public static Dictionary<string, string> Hidden(string html)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Matches only hidden inputs written with type, name, id and value in that order. A
            // later duplicate name replaces the earlier one, and values are HTML-decoded so they
            // post back as typed.
            foreach (Match m in Regex.Matches(html ?? "", "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                d[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return d;
        }

        private string Read(HttpResponseMessage response)
        {
            Status = response.StatusCode;
            Body = response.Content.ReadAsByteArrayAsync().Result;
            ContentType = response.Content.Headers.ContentType == null ? "" : response.Content.Headers.ContentType.ToString();
            string text = Encoding.UTF8.GetString(Body);
            // The body is always decoded as UTF-8 and returned, but only an HTML response replaces
            // Html.
            if (ContentType.StartsWith("text/html")) Html = text;
            return text;
        }
    }
}
