/*
 * Decides whether the site may run. AppLicenseProvider grants a license when LicenseCheck finds a
 * verified registration file or a trial still within ExpirationDays. HardwareInfo builds the
 * request code from chosen machine details. The registration files are looked up in the folder and
 * extension held as StringTable entries 15158 and 15118, and the trial start is read from the
 * database.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace BridaNix
{
    public enum ActivationStatus
    {
        NotActived,
        Actived
    }

    #region LicenseCheck - 试用期与注册文件的检查。
    /// <summary>
    /// 试用期从站点第一次启动算起，记录在站点数据(additional表TrialStart)中；
    /// 激活需要厂商签名的注册文件，厂商的公钥不在本代码中，所以任何上传的文件都不能激活。
    /// </summary>
    public class LicenseCheck
    {
        private static readonly LicenseCheck instance = new LicenseCheck();
        private const string VendorPublicKey = null;

        /// <summary>
        /// trial_days is compared with &lt;= against this value, so with 30 the site stays licensed
        /// through day 30 and is refused from day 31.
        /// </summary>
        public int ExpirationDays = 30;

        public static LicenseCheck Instance()
        {
            return instance;
        }

        /// <summary>已试用天数。</summary>
        public int trial_days()
        {
            // Needs a TrialStart row whose value DateTime.Parse accepts under the current culture;
            // with no row Rows[0] throws, and an unparseable value makes Parse throw.
            DataTable dt = new Data().Inquiry("select value from additional where item='TrialStart'").Tables[0];
            DateTime start = DateTime.Parse(dt.Rows[0]["value"].ToString());
            // The cast truncates, so a start 29 days and 23 hours ago gives 29.
            return (int)(DateTime.Now - start).TotalDays;
        }

        public ActivationStatus is_activated()
        {
            return GetData().Count > 0 ? ActivationStatus.Actived : ActivationStatus.NotActived;
        }

        /// <summary>有效注册文件中的数据(每行 键=值，最后一行 sign=签名)。</summary>
        public SortedList GetData()
        {
            SortedList data = new SortedList();
            string folder = HttpContext.Current.Server.MapPath(StringTable.Get(15158));
            if (VendorPublicKey == null || !Directory.Exists(folder)) return data;
            foreach (string file in Directory.GetFiles(folder, "*" + StringTable.Get(15118)))
            {
                string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                // The signature covers every line but the last, joined with \n; ReadAllLines drops
                // \r, so Windows line endings yield the same bytes.
                string body = string.Join("\n", lines.Take(lines.Length - 1));
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(VendorPublicKey);
                if (lines.Length < 2 || !rsa.VerifyData(Encoding.UTF8.GetBytes(body), "SHA256",
                        Convert.FromBase64String(lines[lines.Length - 1].Substring(5)))) continue;
                foreach (string line in lines.Take(lines.Length - 1))
                    data[line.Split('=')[0]] = line.Substring(line.IndexOf('=') + 1);
                return data;
            }
            return data;
        }
    }
    #endregion

    #region AppLicenseProvider - 激活或试用期内才授予许可。
    public class AppLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            LicenseCheck check = LicenseCheck.Instance();
            // || stops at an activation, so the trial date is only read for sites that are not
            // activated; returning null grants no license.
            if (check.is_activated() == ActivationStatus.Actived || check.trial_days() <= check.ExpirationDays)
                return new TrialLicense(type.FullName);
            return null;
        }

        private class TrialLicense : License
        {
            private readonly string key;
            public TrialLicense(string key) { this.key = key; }
            public override string LicenseKey { get { return key; } }
            public override void Dispose() { }
        }
    }

    public class PageLicenseProvider : AppLicenseProvider
    {
    }
    #endregion

    #region HardwareInfo - 由所选硬件信息生成注册申请码。
    public static class HardwareInfo
    {
        public static string GetRequestCode(bool cpu, bool board, bool bios, bool disk, bool mac, bool machineName)
        {
            StringBuilder sb = new StringBuilder();
            if (cpu) sb.Append(ReadLine("/proc/cpuinfo", "model name"));
            if (board) sb.Append(ReadFile("/sys/class/dmi/id/board_name") + ReadFile("/sys/class/dmi/id/product_uuid") + ReadFile("/etc/machine-id"));
            if (bios) sb.Append(ReadFile("/sys/class/dmi/id/bios_version"));
            if (disk) sb.Append(string.Join(",", DriveInfo.GetDrives().Where(d => d.Name == "/").Select(d => d.TotalSize)));
            if (mac) sb.Append(string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a)));
            if (machineName) sb.Append(Environment.MachineName);
            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            // Only the first 12 of SHA-1's 20 bytes are kept; BitConverter writes them as 24
            // upper-case hex digits with dashes, which Replace strips.
            string hex = BitConverter.ToString(hash, 0, 12).Replace("-", "");
            // The 24 digits are cut into six groups of four, joined by dashes, e.g.
            // XXXX-XXXX-XXXX-XXXX-XXXX-XXXX.
            return string.Join("-", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 4, 4)));
        }

        private static string ReadFile(string path)
        {
            try { return File.ReadAllText(path).Trim(); } catch (Exception) { return ""; }
        }

        private static string ReadLine(string path, string key)
        {
            return ReadFile(path).Split('\n').FirstOrDefault(l => l.StartsWith(key)) ?? "";
        }
    }
    #endregion
}
