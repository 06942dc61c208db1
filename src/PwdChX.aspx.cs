/*
 * Lets a logged-in staff member change their own password. On first load it gets the validated
 * staff row from Auth and keeps it in view state. It writes "-1" to the response when that row's
 * Position differs from the query string. The OK handler checks the inputs in order, compares the
 * sign of the old password with the stored Sign, stores the new sign for the row's ID, then opens
 * Default.aspx. Cancel only clears the three fields.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BridaNix
{
    public class PwdChX : Page
    {
        protected HtmlForm form1;
        protected UpdatePanel UpdatePanelMain;
        protected HtmlInputPassword txtOldPwd;
        protected HtmlInputPassword txtNewPwd;
        protected HtmlInputPassword txtNewPwdConfirm;
        protected Button ButtonOk;
        protected Button ButtonCancel;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
                return;
            // Kept in view state so ButtonOk_Click can read ID and Sign on postback without
            // calling Auth again.
            ViewState["Table"] = new Auth().GetValidatedStaffTable();
            if (ViewState["Table"] == null)
                return;
            string position = ((DataTable)ViewState["Table"]).Rows[0]["Position"].ToString();
            // Any leading '?' is trimmed, so a query string "?3" matches Position "3".
            if (position !=ClientQueryString.TrimStart('?'))
                Response.Write("-1");//Unauthorized login;//用户越权登录
        }
        protected void ButtonOk_Click(object sender, EventArgs e)
        {
            if (txtOldPwd.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请输入原密码");
                return;
            }
            if (txtNewPwd.Value == "")
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "请输入新密码");
                return;
            }
            // Length is checked only after the empty check, so the accepted range is 6 to 16
            // characters inclusive: 5 is rejected and 16 is accepted.
            if (txtNewPwd.Value.Length < 6)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "新密码长度不能少于6");
                return;
            }
            if (txtNewPwd.Value.Length > 16)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "新密码长度不能多于16");
                return;
            }
            if (txtNewPwd.Value != txtNewPwdConfirm.Value)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "确认密码不正确");
                return;
            }
            int id = (int)((DataTable)ViewState["Table"]).Rows[0]["ID"];
            string oldSign = (string)((DataTable)ViewState["Table"]).Rows[0]["Sign"];
            string inputSign = new Utils().GetSign(txtOldPwd.Value);
            // The old password is checked by comparing its sign with the stored Sign, never
            // against plain text.
            if (oldSign != inputSign)
            {
                new Utils().WebMessageBox2(UpdatePanelMain, "原密码不正确");
                return;
            }
            string sign = new Utils().GetSign(txtNewPwd.Value);
            new Data().Edit("UPDATE Staff SET sign = N'" + sign + "' WHERE sdid = " + id);
            new Utils().WebMessageBox2(UpdatePanelMain, "密码已更改");
            new Utils().ScriptExecute2(UpdatePanelMain, "window.open(\"Default.aspx\")");
        }
        protected void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Only the inputs are cleared; nothing on the server changes.
            txtOldPwd.Value = "";
            txtNewPwd.Value = "";
            txtNewPwdConfirm.Value = "";
        }
    }
}
