<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.LogX" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>查看日志</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <Triggers><asp:PostBackTrigger ControlID="ButtonExportLog" /></Triggers>
            <ContentTemplate>
                <div class="container-fluid mt-3">
                    <div class="row">
                        <div class="col-md-2">
                            <asp:TreeView ID="TreeViewLog" runat="server" OnSelectedNodeChanged="TreeViewLog_SelectedNodeChanged" SelectedNodeStyle-Font-Bold="true">
                                <Nodes>
                                    <asp:TreeNode Text="全部记录" Value="0" Expanded="True">
                                        <asp:TreeNode Text="可信地址" Value="1" />
                                        <asp:TreeNode Text="非可信地址" Value="00" />
                                    </asp:TreeNode>
                                </Nodes>
                            </asp:TreeView>
                        </div>
                        <div class="col-md-10">
                            <div class="d-flex gap-2 mb-2 align-items-center">
                                <input id="dateTime1" runat="server" type="text" onfocus="this.type='date'" placeholder="yyyy-mm-dd" class="form-control w-auto" />
                                <span>至</span>
                                <input id="dateTime2" runat="server" type="text" onfocus="this.type='date'" placeholder="yyyy-mm-dd" class="form-control w-auto" />
                                <asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-primary" OnClick="ButtonQuery_Click" />
                                <asp:Button ID="ButtonSetLoginAddr" runat="server" Text="设置可信地址" CssClass="btn btn-secondary" OnClick="ButtonSetLoginAddr_Click"
                                    OnClientClick="bootstrap.Modal.getOrCreateInstance(document.getElementById('PanelSetLoginAddrModal')).show();" />
                                <asp:Button ID="ButtonExportLog" runat="server" Text="导出" CssClass="btn btn-success" OnClick="ButtonExportLog_Click" />
                            </div>
                            <asp:GridView ID="GridViewLog" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true" PageSize="10"
                                CssClass="table table-sm table-bordered" OnPageIndexChanging="GridViewLog_PageIndexChanging"
                                OnDataBound="GridViewLog_DataBound" OnRowDataBound="GridViewLog_RowDataBound">
                                <Columns>
                                    <asp:TemplateField>
                                        <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                        <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="ID" HeaderText="编号" />
                                    <asp:BoundField DataField="Name" HeaderText="姓名" />
                                    <asp:BoundField DataField="WorkNumber" HeaderText="工号" />
                                    <asp:BoundField DataField="Department" HeaderText="部门" />
                                    <asp:BoundField DataField="Account" HeaderText="登录账号" />
                                    <asp:BoundField DataField="ClientAddr" HeaderText="登录地址" />
                                    <asp:BoundField DataField="Location" HeaderText="所在地" />
                                    <asp:BoundField DataField="Time" HeaderText="登录时间" />
                                    <asp:BoundField DataField="Result" HeaderText="结果" />
                                </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton ID="LinkButtonFirst" runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                                    <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                                    <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                                    <asp:LinkButton ID="LinkButtonLast" runat="server" CommandName="Page" CommandArgument="Last" Text="尾页" />
                                    第<asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />页
                                    每页<asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                        <asp:ListItem>5</asp:ListItem>
                                        <asp:ListItem>10</asp:ListItem>
                                        <asp:ListItem>20</asp:ListItem>
                                        <asp:ListItem>50</asp:ListItem>
                                    </asp:DropDownList>条
                                </PagerTemplate>
                                <EmptyDataTemplate>没有记录</EmptyDataTemplate>
                            </asp:GridView>
                        </div>
                    </div>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Panel ID="PanelSetLoginAddrModal" runat="server" CssClass="modal fade" TabIndex="-1">
            <div class="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">设置可信地址</h5></div>
                    <div class="modal-body">
                        <asp:UpdatePanel ID="UpdatePanelSetLoginAddr1" runat="server">
                            <ContentTemplate><input id="textLoginAddr" runat="server" type="text" class="form-control" /></ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                    <div class="modal-footer">
                        <asp:UpdatePanel ID="UpdatePanelSetLoginAddr2" runat="server">
                            <ContentTemplate>
                                <asp:Button ID="ButtonSetLoginAddrOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonSetLoginAddrOk_Click"
                                    OnClientClick="bootstrap.Modal.getOrCreateInstance(document.getElementById('PanelSetLoginAddrModal')).hide();" />
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                </div>
            </div>
        </asp:Panel>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
</body>
</html>
