<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Role" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>部门权限</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <ContentTemplate>
                <div class="container-fluid mt-3 row">
                    <div class="col-2">
                        <h6>部门</h6>
                        <asp:TreeView ID="TreeViewRole" runat="server" OnSelectedNodeChanged="TreeViewRole_SelectedNodeChanged" SelectedNodeStyle-CssClass="fw-bold">
                            <Nodes>
                                <asp:TreeNode Text="总公司" Value="总公司">
                                    <asp:TreeNode Text="研发部" Value="研发部">
                                        <asp:TreeNode Text="开发一组" Value="开发一组" />
                                    </asp:TreeNode>
                                    <asp:TreeNode Text="市场部" Value="市场部" />
                                </asp:TreeNode>
                            </Nodes>
                        </asp:TreeView>
                    </div>
                    <div class="col">
                        <h6>部门权限</h6>
                        <div class="input-group input-group-sm mb-2">
                            <asp:DropDownList ID="DropDownListQuery1" runat="server" CssClass="form-select">
                                <asp:ListItem Value="Code">编码</asp:ListItem><asp:ListItem Value="Name">名称</asp:ListItem></asp:DropDownList>
                            <asp:TextBox ID="TextBoxQuery1" runat="server" CssClass="form-control" />
                            <asp:Button ID="ButtonQuery1" runat="server" Text="查询" CssClass="btn btn-outline-primary" OnClick="ButtonQuery1_Click" />
                            <asp:Button ID="ButtonDeleteRole" runat="server" Text="删除" CssClass="btn btn-danger" OnClick="ButtonDeleteRole_Click" />
                        </div>
                        <asp:GridView ID="GridViewRole1" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true" PageSize="10"
                            CssClass="table table-sm table-bordered" OnPageIndexChanging="GridViewRole1_PageIndexChanging" OnDataBound="GridViewRole1_DataBound">
                            <Columns>
                                <asp:TemplateField>
                                    <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll1" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll1_CheckedChanged" /></HeaderTemplate>
                                    <ItemTemplate><asp:CheckBox ID="CheckBoxSelect1" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect1_CheckedChanged" /></ItemTemplate>
                                </asp:TemplateField>
                                <asp:BoundField DataField="Code" HeaderText="编码" />
                                <asp:BoundField DataField="Name" HeaderText="名称" />
                            </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Last" Text="末页" />
                                    第 <asp:DropDownList ID="DropDownListGo1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo1_SelectedIndexChanged" /> 页
                                    每页 <asp:DropDownList ID="DropDownListPageSize1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize1_SelectedIndexChanged">
                                        <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem></asp:DropDownList> 行
                                </PagerTemplate>
                        </asp:GridView>
                    </div>
                    <div class="col">
                        <h6>可添加的权限</h6>
                        <div class="input-group input-group-sm mb-2">
                            <asp:DropDownList ID="DropDownListQuery2" runat="server" CssClass="form-select">
                                <asp:ListItem Value="Code">编码</asp:ListItem><asp:ListItem Value="Name">名称</asp:ListItem></asp:DropDownList>
                            <asp:TextBox ID="TextBoxQuery2" runat="server" CssClass="form-control" />
                            <asp:Button ID="ButtonQuery2" runat="server" Text="查询" CssClass="btn btn-outline-primary" OnClick="ButtonQuery2_Click" />
                            <asp:Button ID="ButtonAddRole" runat="server" Text="添加" CssClass="btn btn-success" OnClick="ButtonAddRole_Click" />
                        </div>
                        <asp:GridView ID="GridViewRole2" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true" PageSize="10"
                            CssClass="table table-sm table-bordered" OnPageIndexChanging="GridViewRole2_PageIndexChanging" OnDataBound="GridViewRole2_DataBound">
                            <Columns>
                                <asp:TemplateField>
                                    <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll2" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll2_CheckedChanged" /></HeaderTemplate>
                                    <ItemTemplate><asp:CheckBox ID="CheckBoxSelect2" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect2_CheckedChanged" /></ItemTemplate>
                                </asp:TemplateField>
                                <asp:BoundField DataField="Code" HeaderText="编码" />
                                <asp:BoundField DataField="Name" HeaderText="名称" />
                            </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                                    <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Last" Text="末页" />
                                    第 <asp:DropDownList ID="DropDownListGo2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo2_SelectedIndexChanged" /> 页
                                    每页 <asp:DropDownList ID="DropDownListPageSize2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize2_SelectedIndexChanged">
                                        <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem></asp:DropDownList> 行
                                </PagerTemplate>
                        </asp:GridView>
                    </div>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
