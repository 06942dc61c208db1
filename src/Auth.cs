/*
 * Looks up staff rows in R_Staff that match an account value and a password signature. The values
 * are either passed in directly or read from the current web request. The cookie path takes the
 * account from the "WesStaff" cookie and the signature from Session. It builds the same query as
 * the direct path and accepts only a single matching row. Both paths run the query through
 * Data.Inquiry and return its first table.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Web;
using System.Management;
namespace BridaNix
{
    public class Auth
    {
        #region 验证并检索员工 - GetValidatedStaffTable(string strUser,string strPwdSign)
        /// <summary>
        /// 验证并检索员工
        /// </summary>
        /// <param name="strUser">账户名</param>
        /// <param name="strPwdSign">账户密码加密签名</param>
        /// <returns>员工DataTable</returns>
        public DataTable GetValidatedStaffTable(string strUser, string strPwdSign)
        {
            string strCommandAuth;
            // Each single quote is doubled so the value stays inside its quoted SQL literal, and
            // null becomes an empty string.
            string strUserSql = (strUser ?? string.Empty).Replace("'", "''");
            string strPwdSignSql = (strPwdSign ?? string.Empty).Replace("'", "''");
            // The account value may match any of gz, dh or sjh, and the signature must also match.
            // The result can hold zero, one or several rows, so the caller decides what counts as
            // valid.
            strCommandAuth = "SELECT * FROM R_Staff WHERE (gz='"
                    + strUserSql
                    + "' OR dh='"
                    + strUserSql
                    + "' OR sjh='"
                    + strUserSql
                    + "' ) AND pwdSign='"
                    + strPwdSignSql
                    + "'";
            return new Data().Inquiry(strCommandAuth).Tables[0];
        }
        #endregion

        #region 验证Cookie并检索员工 - GetValidatedStaffTable()
        /// <summary>
        /// 验证Cookie并检索员工
        /// </summary>
        /// <returns>员工DataTable</returns>
        public DataTable GetValidatedStaffTable()
        {
            string strUser, strPwdSign;
            string strCommandAuth;
            DataTable staffDataTable;
            getValidateTicketFromCookie(out strUser, out strPwdSign);
            // Writing "Failure" does not end the method: the query still runs, with empty strings
            // for both values.
            if (strUser == null)
            {
                HttpContext.Current.Response.Write("Failure");
            }
            string strUserSql = (strUser ?? string.Empty).Replace("'", "''");
            string strPwdSignSql = (strPwdSign ?? string.Empty).Replace("'", "''");

            strCommandAuth = "SELECT * FROM R_Staff WHERE (gz='"
                    + strUserSql
                    + "' OR dh='"
                    + strUserSql
                    + "' OR sjh='"
                    + strUserSql
                    + "' ) AND pwdSign='"
                    + strPwdSignSql
                    + "'";
            staffDataTable = new Data().Inquiry(strCommandAuth).Tables[0];
            // Only exactly one row is accepted. Zero or several rows write "Failure" and return
            // null, so callers must check for null.
            if (staffDataTable.Rows.Count == 1)
            {
                return staffDataTable;
            }
            else
            {
                HttpContext.Current.Response.Write("Failure");
                return null;
            }
        }
        

        #endregion

        #region Cookie中取出票据 - getValidateTicketFromCookie(out string strUser,out string strPwdSign)
        /// <summary>
        /// Cookie中取出票据（账户名；签名在Session中）
        /// </summary>
        /// <param name="strUser"></param>
        /// <param name="strPwdSign"></param>
        private static void getValidateTicketFromCookie(out string strUser, out string strPwdSign)
        {
            // A missing cookie leaves both values null. If the cookie exists but Session has no
            // "sign", only the signature is null.
            HttpCookie cookie = HttpContext.Current.Request.Cookies["WesStaff"];
            if (cookie == null)
            {
                strUser = null;
                strPwdSign = null;
                return;
            }
            strUser = cookie["user"];
            strPwdSign = (string)HttpContext.Current.Session["sign"];
        }
        #endregion
    }
}
