<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.MsgX" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>留言反馈</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <ContentTemplate>
                <div class="container-fluid mt-3">
                    <div class="row">
                        <div class="col-2">
                            <asp:TreeView ID="TreeViewMessage" runat="server" OnSelectedNodeChanged="TreeViewMessage_SelectedNodeChanged">
                                <Nodes>
                                    <asp:TreeNode Text="全部留言" Value="0" />
                                    <asp:TreeNode Text="未反馈" Value="1" />
                                    <asp:TreeNode Text="已反馈" Value="2" />
                                </Nodes>
                            </asp:TreeView>
                        </div>
                        <div class="col-10">
                            <div class="d-flex gap-2 mb-2">
                                <div id="queryPart" runat="server" class="d-flex gap-2">
                                    <asp:DropDownList ID="DropDownListQuery" runat="server" CssClass="form-select form-select-sm w-auto">
                                        <asp:ListItem Text="工号" Value="workNumber" />
                                        <asp:ListItem Text="姓名" Value="Name" />
                                        <asp:ListItem Text="部门" Value="department" />
                                    </asp:DropDownList>
                                    <asp:TextBox ID="TextBoxQuery" runat="server" CssClass="form-control form-control-sm w-auto" />
                                    <asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-sm btn-primary" OnClick="ButtonQuery_Click" />
                                </div>
                                <asp:Button ID="ButtonAddMessage" runat="server" Text="留言" CssClass="btn btn-sm btn-success" OnClick="ButtonAddMessage_Click"
                                    OnClientClick="bootstrap.Modal.getOrCreateInstance(document.getElementById('PanelAddMessage')).show();" />
                                <asp:Button ID="ButtonDeleteMessage" runat="server" Text="删除" CssClass="btn btn-sm btn-danger" OnClick="ButtonDeleteMessage_Click" />
                            </div>
                            <asp:GridView ID="GridViewMessage" runat="server" AutoGenerateColumns="false" DataKeyNames="ID,workNumber" AllowPaging="true" PageSize="10"
                                CssClass="table table-sm table-bordered" OnPageIndexChanging="GridViewMessage_PageIndexChanging" OnDataBound="GridViewMessage_DataBound"
                                OnRowDataBound="GridViewMessage_RowDataBound" OnRowCommand="GridViewMessage_RowCommand">
                                <Columns>
                                    <asp:TemplateField>
                                        <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                        <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="ID" HeaderText="编号" />
                                    <asp:BoundField DataField="workNumber" HeaderText="工号" />
                                    <asp:BoundField DataField="Name" HeaderText="姓名" />
                                    <asp:BoundField DataField="department" HeaderText="部门" />
                                    <asp:BoundField DataField="messageTime" HeaderText="留言时间" />
                                    <asp:BoundField DataField="message" HeaderText="留言" />
                                    <asp:BoundField DataField="feedbackTime" HeaderText="反馈时间" />
                                    <asp:BoundField DataField="feedback" HeaderText="反馈" />
                                    <asp:TemplateField>
                                        <ItemTemplate>
                                            <asp:LinkButton ID="LinkButtonView" runat="server" Text="反馈" CommandName="LinkButtonView" CommandArgument="<%# Container.DisplayIndex %>"
                                                OnClientClick="bootstrap.Modal.getOrCreateInstance(document.getElementById('PanelFeedbackModal')).show();" />
                                        </ItemTemplate>
                                    </asp:TemplateField>
                                </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                                    第<asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />页
                                    <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                                    每页<asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                        <asp:ListItem Value="5" /><asp:ListItem Value="10" /><asp:ListItem Value="20" /><asp:ListItem Value="50" />
                                    </asp:DropDownList>条
                                </PagerTemplate>
                            </asp:GridView>
                        </div>
                    </div>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:Panel ID="PanelFeedbackModal" runat="server" CssClass="modal fade" tabindex="-1">
            <div class="modal-dialog modal-lg">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">留言详情</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <div class="modal-body">
                        <asp:UpdatePanel ID="UpdatePanelFeedback1" runat="server">
                            <ContentTemplate>
                                <table class="table table-sm">
                                    <tr><th>编号</th><td><asp:Label ID="LabelID" runat="server" /></td><th>工号</th><td><asp:Label ID="LabelWorkNumber1" runat="server" /></td></tr>
                                    <tr><th>姓名</th><td><asp:Label ID="LabelUserName1" runat="server" /></td><th>部门</th><td><asp:Label ID="LabelDepartment1" runat="server" /></td></tr>
                                    <tr><th>留言</th><td colspan="3"><asp:Label ID="LabelMessage" runat="server" /></td></tr>
                                    <tr><th>留言时间</th><td colspan="3"><asp:Label ID="LabelMessageTime" runat="server" /></td></tr>
                                    <tr><th>反馈</th><td colspan="3"><asp:Label ID="LabelFeedback" runat="server" /></td></tr>
                                    <tr><th>反馈时间</th><td colspan="3"><asp:Label ID="LabelFeedbackTime" runat="server" /></td></tr>
                                </table>
                            </ContentTemplate>
                        </asp:UpdatePanel>
                        <table class="table table-sm">
                            <tr id="feedBack" runat="server">
                                <td runat="server">回复</td>
                                <td runat="server"><textarea id="TextAreaFeedback" runat="server" class="form-control" rows="3"></textarea></td>
                            </tr>
                        </table>
                    </div>
                    <div class="modal-footer">
                        <asp:UpdatePanel ID="UpdatePanelFeedback2" runat="server">
                            <ContentTemplate>
                                <asp:Button ID="ButtonFeedbackOk" runat="server" Text="提交反馈" CssClass="btn btn-primary" OnClick="ButtonFeedbackOk_Click" />
                            </ContentTemplate>
                        </asp:UpdatePanel>
                        <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">关闭</button>
                    </div>
                </div>
            </div>
        </asp:Panel>

        <asp:Panel ID="PanelAddMessage" runat="server" CssClass="modal fade" tabindex="-1">
            <div class="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">留言</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <div class="modal-body">
                        <asp:UpdatePanel ID="UpdatePanelAddMessage1" runat="server">
                            <ContentTemplate>
                                <p>工号：<asp:Label ID="LabelWorkNumber2" runat="server" />　姓名：<asp:Label ID="LabelUserName2" runat="server" />　部门：<asp:Label ID="LabelDepartment2" runat="server" /></p>
                            </ContentTemplate>
                        </asp:UpdatePanel>
                        <textarea id="TextAreaMessage" runat="server" class="form-control" rows="4"></textarea>
                    </div>
                    <div class="modal-footer">
                        <asp:UpdatePanel ID="UpdatePanelAddMessage2" runat="server">
                            <ContentTemplate>
                                <asp:Button ID="ButtonAddMessageOk" runat="server" Text="提交" CssClass="btn btn-primary" OnClick="ButtonAddMessageOk_Click" />
                            </ContentTemplate>
                        </asp:UpdatePanel>
                        <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">关闭</button>
                    </div>
                </div>
            </div>
        </asp:Panel>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
</body>
</html>
