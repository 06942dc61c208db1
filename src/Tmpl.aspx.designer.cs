namespace BridaNix
{
    public partial class Tmpl
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.UpdatePanel UpdatePanelMain;
        protected global::System.Web.UI.WebControls.TreeView TreeViewTemplate;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonAddTemplate;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonEditNode;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonDeleteNode;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonUpNode;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonDownNode;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListQuery;
        protected global::System.Web.UI.WebControls.TextBox TextBoxQuery;
        protected global::System.Web.UI.WebControls.Button ButtonQuery;
        protected global::System.Web.UI.WebControls.Button ButtonAddWesField;
        protected global::System.Web.UI.WebControls.Button ButtonDelete;
        protected global::System.Web.UI.WebControls.Button ButtonDownloadTemplate;
        protected global::System.Web.UI.WebControls.GridView GridViewWesField;
        protected global::System.Web.UI.WebControls.Panel PanelAddTemplateModal;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAddTemplate1;
        protected global::System.Web.UI.HtmlControls.HtmlInputText textTemplate;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl addTemplateMessage;
        protected global::System.Web.UI.HtmlControls.HtmlImage addTemplateCheck;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl addTemplateTips;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAddTemplate2;
        protected global::System.Web.UI.WebControls.Button ButtonAddTemplateOk;
        protected global::System.Web.UI.WebControls.Panel PanelEditNodeModal;
        protected global::System.Web.UI.UpdatePanel UpdatePanelEditNode1;
        protected global::System.Web.UI.HtmlControls.HtmlInputText textEditNode;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl editNodeMessage;
        protected global::System.Web.UI.HtmlControls.HtmlImage editNodeCheck;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl editNodeTips;
        protected global::System.Web.UI.UpdatePanel UpdatePanelEditNode2;
        protected global::System.Web.UI.WebControls.Button ButtonEditNodeOk;
    }
}
