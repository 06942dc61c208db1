<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Tmpl" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>监测模板</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
    <script src="lib/bootstrap.bundle.min.js"></script>
    <script type="text/javascript">
        function showModal(id) { bootstrap.Modal.getOrCreateInstance(document.getElementById(id)).show(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <Triggers><asp:PostBackTrigger ControlID="ButtonDownloadTemplate" /></Triggers>
            <ContentTemplate>
                <div class="container-fluid p-3">
                    <div class="row">
                        <div class="col-md-3">
                            <div class="mb-2 small">
                                <asp:LinkButton ID="LinkButtonAddTemplate" runat="server" Text="添加" OnClientClick="showModal('PanelAddTemplateModal');" OnClick="LinkButtonAddTemplate_Click" />
                                <asp:LinkButton ID="LinkButtonEditNode" runat="server" Text="修改" OnClientClick="showModal('PanelEditNodeModal');" OnClick="LinkButtonEditNode_Click" />
                                <asp:LinkButton ID="LinkButtonDeleteNode" runat="server" Text="删除" OnClientClick="return confirm('删除该监测项目及其全部数据？');" OnClick="LinkButtonDeleteNode_Click" />
                                <asp:LinkButton ID="LinkButtonUpNode" runat="server" Text="上移" OnClick="LinkButtonUpNode_Click" />
                                <asp:LinkButton ID="LinkButtonDownNode" runat="server" Text="下移" OnClick="LinkButtonDownNode_Click" />
                            </div>
                            <asp:TreeView ID="TreeViewTemplate" runat="server" OnSelectedNodeChanged="TreeViewTemplate_SelectedNodeChanged">
                                <SelectedNodeStyle Font-Bold="True" BackColor="#CFE2FF" />
                            </asp:TreeView>
                        </div>
                        <div class="col-md-9">
                            <div class="d-flex gap-2 mb-2">
                                <asp:DropDownList ID="DropDownListQuery" runat="server" CssClass="form-select w-auto">
                                    <asp:ListItem Value="检测点名称" Text="监测点名称" />
                                    <asp:ListItem Value="顺序号" Text="排序号" />
                                </asp:DropDownList>
                                <asp:TextBox ID="TextBoxQuery" runat="server" CssClass="form-control w-auto" />
                                <asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-primary" OnClick="ButtonQuery_Click" />
                                <asp:Button ID="ButtonAddWesField" runat="server" Text="添加" CssClass="btn btn-success" OnClick="ButtonAddWesField_Click" />
                                <asp:Button ID="ButtonDelete" runat="server" Text="删除" CssClass="btn btn-danger" OnClick="ButtonDelete_Click" />
                                <asp:Button ID="ButtonDownloadTemplate" runat="server" Text="下载模板" CssClass="btn btn-secondary" OnClick="ButtonDownloadTemplate_Click" />
                            </div>
                            <asp:GridView ID="GridViewWesField" runat="server" AutoGenerateColumns="False" DataKeyNames="检测点ID,tmplID"
                                AllowPaging="True" PageSize="10" CssClass="table table-sm table-bordered"
                                OnRowEditing="GridViewWesField_RowEditing" OnRowUpdating="GridViewWesField_RowUpdating"
                                OnRowCancelingEdit="GridViewWesField_RowCancelingEdit" OnPageIndexChanging="GridViewWesField_PageIndexChanging"
                                OnDataBound="GridViewWesField_DataBound" OnRowDataBound="GridViewWesField_RowDataBound">
                                <Columns>
                                    <asp:TemplateField>
                                        <HeaderTemplate><asp:CheckBox ID="checkall" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                        <ItemTemplate><asp:CheckBox ID="check" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="检测点ID" HeaderText="编号" ReadOnly="True" />
                                    <asp:BoundField DataField="检测点名称" HeaderText="监测点名称" />
                                    <asp:TemplateField HeaderText="考核项目">
                                        <ItemTemplate><asp:CheckBox ID="CheckBoxType" runat="server" Enabled="False" Checked='<%# Eval("是否考核项目").ToString() == "1" %>' /></ItemTemplate>
                                        <EditItemTemplate><asp:CheckBox ID="CheckBoxType" runat="server" Checked='<%# Eval("是否考核项目").ToString() == "1" %>' /></EditItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="顺序号" HeaderText="排序号" />
                                    <asp:TemplateField>
                                        <ItemTemplate><asp:LinkButton ID="LinkButtonEdit" runat="server" CommandName="Edit" Text="编辑" /></ItemTemplate>
                                        <EditItemTemplate>
                                            <asp:LinkButton ID="LinkButtonEdit" runat="server" CommandName="Update" Text="保存" />
                                            <asp:LinkButton ID="LinkButtonDelete" runat="server" CommandName="Cancel" Text="取消" />
                                            <asp:LinkButton ID="LinkButtonAddOk" runat="server" Visible="False" Text="确定" OnClick="LinkButtonAddOk_Click" />
                                            <asp:LinkButton ID="LinkButtonAddCancel" runat="server" Visible="False" Text="取消" OnClick="LinkButtonAddCancel_Click" />
                                        </EditItemTemplate>
                                    </asp:TemplateField>
                                </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton ID="LinkButtonFirst" runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                                    <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                                    <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                                    <asp:LinkButton ID="LinkButtonLast" runat="server" CommandName="Page" CommandArgument="Last" Text="末页" />
                                    第<asp:DropDownList ID="DropDownListPageIndex" runat="server" AutoPostBack="True" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />页
                                    每页<asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="True" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                        <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>50</asp:ListItem>
                                    </asp:DropDownList>条
                                </PagerTemplate>
                            </asp:GridView>
                        </div>
                    </div>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:Panel ID="PanelAddTemplateModal" runat="server" CssClass="modal fade" tabindex="-1">
            <div class="modal-dialog"><div class="modal-content">
                <div class="modal-header"><h5 class="modal-title">添加监测项目</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                <asp:UpdatePanel ID="UpdatePanelAddTemplate1" runat="server"><ContentTemplate>
                    <div class="modal-body">
                        <input id="textTemplate" runat="server" type="text" class="form-control mb-2" placeholder="监测项目名称" />
                        <div id="addTemplateMessage" runat="server" style="visibility: hidden;"><img id="addTemplateCheck" runat="server" src="image/correct.png" alt="" /> <span id="addTemplateTips" runat="server"></span></div>
                    </div>
                </ContentTemplate></asp:UpdatePanel>
                <asp:UpdatePanel ID="UpdatePanelAddTemplate2" runat="server"><ContentTemplate>
                    <div class="modal-footer"><asp:Button ID="ButtonAddTemplateOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonAddTemplateOk_Click" /></div>
                </ContentTemplate></asp:UpdatePanel>
            </div></div>
        </asp:Panel>

        <asp:Panel ID="PanelEditNodeModal" runat="server" CssClass="modal fade" tabindex="-1">
            <div class="modal-dialog"><div class="modal-content">
                <div class="modal-header"><h5 class="modal-title">修改监测项目</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                <asp:UpdatePanel ID="UpdatePanelEditNode1" runat="server"><ContentTemplate>
                    <div class="modal-body">
                        <input id="textEditNode" runat="server" type="text" class="form-control mb-2" placeholder="监测项目名称" />
                        <div id="editNodeMessage" runat="server" style="visibility: hidden;"><img id="editNodeCheck" runat="server" src="image/correct.png" alt="" /> <span id="editNodeTips" runat="server"></span></div>
                    </div>
                </ContentTemplate></asp:UpdatePanel>
                <asp:UpdatePanel ID="UpdatePanelEditNode2" runat="server"><ContentTemplate>
                    <div class="modal-footer"><asp:Button ID="ButtonEditNodeOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonEditNodeOk_Click" /></div>
                </ContentTemplate></asp:UpdatePanel>
            </div></div>
        </asp:Panel>
    </form>
</body>
</html>
