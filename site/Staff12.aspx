<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Staff12" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>部门与员工</title>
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
            <Triggers><asp:PostBackTrigger ControlID="ButtonExportStaff" /></Triggers>
            <ContentTemplate>
                <div class="container-fluid p-3">
                    <div class="row">
                        <div class="col-md-3">
                            <div class="mb-2 small">
                                <asp:LinkButton ID="LinkButtonAddRootNode" runat="server" Text="添加根部门" OnClientClick="showModal('myAddRootNodeModal');" OnClick="LinkButtonAddRootNode_Click" />
                                <asp:LinkButton ID="LinkButtonAddChildNode" runat="server" Text="添加子部门" OnClientClick="showModal('myAddChildNodeModal');" OnClick="LinkButtonAddChildNode_Click" />
                                <asp:LinkButton ID="LinkButtonEditNode" runat="server" Text="修改" OnClick="LinkButtonEditNode_Click" />
                                <asp:LinkButton ID="LinkButtonDeleteNode" runat="server" Text="删除" OnClick="LinkButtonDeleteNode_Click" />
                                <asp:LinkButton ID="LinkButtonUpNode" runat="server" Text="上移" OnClick="LinkButtonUpNode_Click" />
                                <asp:LinkButton ID="LinkButtonDownNode" runat="server" Text="下移" OnClick="LinkButtonDownNode_Click" />
                            </div>
                            <asp:TreeView ID="TreeViewDepartment" runat="server" OnSelectedNodeChanged="TreeViewDepartment_SelectedNodeChanged">
                                <SelectedNodeStyle Font-Bold="True" BackColor="#CFE2FF" />
                            </asp:TreeView>
                        </div>
                        <div class="col-md-9">
                            <div class="d-flex gap-2 mb-2">
                                <asp:DropDownList ID="DropDownListQuery" runat="server" CssClass="form-select w-auto">
                                    <asp:ListItem Value="name" Text="姓名" />
                                    <asp:ListItem Value="title" Text="职位" />
                                    <asp:ListItem Value="department" Text="部门" />
                                    <asp:ListItem Value="officeplace" Text="办公地点" />
                                    <asp:ListItem Value="telephone" Text="座机" />
                                    <asp:ListItem Value="mobile" Text="手机" />
                                </asp:DropDownList>
                                <asp:TextBox ID="TextBoxQuery" runat="server" CssClass="form-control w-auto" />
                                <asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-primary" OnClick="ButtonQuery_Click" />
                                <asp:Button ID="ButtonAddStaff" runat="server" Text="添加" CssClass="btn btn-success" OnClick="ButtonAddStaff_Click" />
                                <asp:Button ID="ButtonDelete" runat="server" Text="删除" CssClass="btn btn-danger" OnClick="ButtonDelete_Click" />
                                <asp:Button ID="ButtonImportStaff" runat="server" Text="导入" CssClass="btn btn-secondary" OnClientClick="showModal('myImportStaffModal'); return false;" />
                                <asp:Button ID="ButtonExportStaff" runat="server" Text="导出" CssClass="btn btn-secondary" OnClick="ButtonExportStaff_Click" />
                            </div>
                            <asp:GridView ID="GridViewStaff" runat="server" AutoGenerateColumns="False" DataKeyNames="sdid,isvalidated"
                                AllowPaging="True" PageSize="10" CssClass="table table-sm table-bordered"
                                OnRowEditing="GridViewStaff_RowEditing" OnRowUpdating="GridViewStaff_RowUpdating"
                                OnRowCancelingEdit="GridViewStaff_RowCancelingEdit" OnPageIndexChanging="GridViewStaff_PageIndexChanging"
                                OnDataBound="GridViewStaff_DataBound" OnRowDataBound="GridViewStaff_RowDataBound">
                                <Columns>
                                    <asp:TemplateField>
                                        <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                        <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="sdid" HeaderText="编号" ReadOnly="True" />
                                    <asp:BoundField DataField="name" HeaderText="姓名" />
                                    <asp:BoundField DataField="title" HeaderText="职位" />
                                    <asp:TemplateField HeaderText="部门">
                                        <ItemTemplate><%# Eval("department") %></ItemTemplate>
                                        <EditItemTemplate><asp:DropDownList ID="DropDownListDepartment" runat="server" /></EditItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="officeplace" HeaderText="办公地点" />
                                    <asp:BoundField DataField="telephone" HeaderText="座机" />
                                    <asp:BoundField DataField="mobile" HeaderText="手机" />
                                    <asp:TemplateField HeaderText="签名档">
                                        <EditItemTemplate><asp:TextBox ID="TextBoxSign" runat="server" TextMode="Password" Width="100px" /></EditItemTemplate>
                                    </asp:TemplateField>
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
                                    第<asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="True" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />页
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

        <div class="modal fade" id="myAddRootNodeModal" tabindex="-1">
            <asp:Panel ID="PanelAddRootNodeModal" runat="server" CssClass="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">添加根部门</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <asp:UpdatePanel ID="UpdatePanelAddRootNode1" runat="server"><ContentTemplate>
                        <div class="modal-body">
                            <input id="textRootNode" runat="server" type="text" class="form-control mb-2" placeholder="部门名称" />
                            <div id="addRootNodeMessage" runat="server" class="alert" style="display: none;"><img id="addRootNodeCheck" runat="server" src="image/prompt04.png" alt="" /> <span id="addRootNodeTips" runat="server"></span></div>
                        </div>
                    </ContentTemplate></asp:UpdatePanel>
                    <asp:UpdatePanel ID="UpdatePanelAddRootNode2" runat="server"><ContentTemplate>
                        <div class="modal-footer"><asp:Button ID="ButtonAddRootNodeOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonAddRootNodeOk_Click" /></div>
                    </ContentTemplate></asp:UpdatePanel>
                </div>
            </asp:Panel>
        </div>

        <div class="modal fade" id="myAddChildNodeModal" tabindex="-1">
            <asp:Panel ID="PanelAddChildNodeModal" runat="server" CssClass="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">添加子部门</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <asp:UpdatePanel ID="UpdatePanelAddChildNode1" runat="server"><ContentTemplate>
                        <div class="modal-body">
                            <input id="textChildNode" runat="server" type="text" class="form-control mb-2" placeholder="部门名称" />
                            <div id="addChildNodeMessage" runat="server" class="alert" style="display: none;"><img id="addChildNodeCheck" runat="server" src="image/prompt04.png" alt="" /> <span id="addChildNodeTips" runat="server"></span></div>
                        </div>
                    </ContentTemplate></asp:UpdatePanel>
                    <asp:UpdatePanel ID="UpdatePanelAddChildNode2" runat="server"><ContentTemplate>
                        <div class="modal-footer"><asp:Button ID="ButtonAddChildNodeOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonAddChildNodeOk_Click" /></div>
                    </ContentTemplate></asp:UpdatePanel>
                </div>
            </asp:Panel>
        </div>

        <div class="modal fade" id="myEditNodeModal" tabindex="-1">
            <asp:Panel ID="PanelEditNodeModal" runat="server" CssClass="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">修改部门</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <asp:UpdatePanel ID="UpdatePanelEditNode1" runat="server"><ContentTemplate>
                        <div class="modal-body">
                            <input id="textEditNode" runat="server" type="text" class="form-control mb-2" placeholder="部门名称" />
                            <div id="editNodeMessage" runat="server" class="alert" style="display: none;"><img id="editNodeCheck" runat="server" src="image/prompt04.png" alt="" /> <span id="editNodeTips" runat="server"></span></div>
                        </div>
                    </ContentTemplate></asp:UpdatePanel>
                    <asp:UpdatePanel ID="UpdatePanelEditNode2" runat="server"><ContentTemplate>
                        <div class="modal-footer"><asp:Button ID="ButtonEditNodeOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonEditNodeOk_Click" /></div>
                    </ContentTemplate></asp:UpdatePanel>
                </div>
            </asp:Panel>
        </div>

        <div class="modal fade" id="myImportStaffModal" tabindex="-1">
            <asp:Panel ID="PanelImportStaffModal" runat="server" CssClass="modal-dialog">
                <div class="modal-content">
                    <div class="modal-header"><h5 class="modal-title">导入员工（Sheet1：姓名、部门、职位、办公地点、座机、mobile、签名档）</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
                    <asp:UpdatePanel ID="UpdatePanelImportStaff1" runat="server"><ContentTemplate>
                        <div class="modal-body"><asp:FileUpload ID="FileUploadStaff" runat="server" CssClass="form-control" /></div>
                    </ContentTemplate></asp:UpdatePanel>
                    <asp:UpdatePanel ID="UpdatePanelImportStaff2" runat="server">
                        <Triggers><asp:PostBackTrigger ControlID="ButtonImportStaffOk" /></Triggers>
                        <ContentTemplate>
                            <div class="modal-footer"><asp:Button ID="ButtonImportStaffOk" runat="server" Text="导入" CssClass="btn btn-primary" OnClick="ButtonImportStaffOk_Click" /></div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </div>
            </asp:Panel>
        </div>
    </form>
</body>
</html>
