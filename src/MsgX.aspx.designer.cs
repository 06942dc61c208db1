namespace BridaNix
{
    public partial class MsgX
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.UpdatePanel UpdatePanelMain;
        protected global::System.Web.UI.WebControls.TreeView TreeViewMessage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl queryPart;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListQuery;
        protected global::System.Web.UI.WebControls.TextBox TextBoxQuery;
        protected global::System.Web.UI.WebControls.Button ButtonQuery;
        protected global::System.Web.UI.WebControls.Button ButtonAddMessage;
        protected global::System.Web.UI.WebControls.Button ButtonDeleteMessage;
        protected global::System.Web.UI.WebControls.GridView GridViewMessage;
        protected global::System.Web.UI.WebControls.Panel PanelFeedbackModal;
        protected global::System.Web.UI.UpdatePanel UpdatePanelFeedback1;
        protected global::System.Web.UI.WebControls.Label LabelID;
        protected global::System.Web.UI.WebControls.Label LabelWorkNumber1;
        protected global::System.Web.UI.WebControls.Label LabelUserName1;
        protected global::System.Web.UI.WebControls.Label LabelDepartment1;
        protected global::System.Web.UI.WebControls.Label LabelMessageTime;
        protected global::System.Web.UI.WebControls.Label LabelMessage;
        protected global::System.Web.UI.WebControls.Label LabelFeedbackTime;
        protected global::System.Web.UI.WebControls.Label LabelFeedback;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow feedBack;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea TextAreaFeedback;
        protected global::System.Web.UI.UpdatePanel UpdatePanelFeedback2;
        protected global::System.Web.UI.WebControls.Button ButtonFeedbackOk;
        protected global::System.Web.UI.WebControls.Panel PanelAddMessage;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAddMessage1;
        protected global::System.Web.UI.WebControls.Label LabelWorkNumber2;
        protected global::System.Web.UI.WebControls.Label LabelUserName2;
        protected global::System.Web.UI.WebControls.Label LabelDepartment2;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea TextAreaMessage;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAddMessage2;
        protected global::System.Web.UI.WebControls.Button ButtonAddMessageOk;
    }
}
