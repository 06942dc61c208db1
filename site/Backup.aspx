<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Backup" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>数据备份</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <ContentTemplate>
                <div class="container mt-3">
                    <h4>数据备份</h4>
                    <div class="input-group input-group-sm mb-2">
                        <asp:TextBox ID="TextBoxFileName" runat="server" CssClass="form-control" placeholder="备份文件名（db 开头，如 db20240101120000）" />
                        <asp:Button ID="ButtonBackup" runat="server" Text="备份" CssClass="btn btn-primary" OnClick="ButtonBackup_Click" />
                    </div>
                    <div class="input-group input-group-sm mb-2">
                        <input id="dateTime1" runat="server" type="text" class="form-control" />
                        <input id="dateTime2" runat="server" type="text" class="form-control" />
                        <asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-outline-primary" OnClick="ButtonQuery_Click" />
                        <asp:Button ID="ButtonDelete" runat="server" Text="删除" CssClass="btn btn-danger" OnClick="ButtonDelete_Click" />
                    </div>
                    <asp:GridView ID="GridViewBackup" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
                        CssClass="table table-sm table-bordered" OnRowCommand="GridViewBackup_RowCommand"
                        OnPageIndexChanging="GridViewBackup_PageIndexChanging" OnDataBound="GridViewBackup_DataBound">
                        <Columns>
                            <asp:TemplateField>
                                <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="CheckBox1" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                            </asp:TemplateField>
                            <asp:ButtonField CommandName="restore" Text="还原" />
                            <asp:BoundField DataField="name" HeaderText="文件名" />
                            <asp:BoundField DataField="creationTime" HeaderText="创建时间" DataFormatString="{0:yyyy-MM-dd HH:mm:ss}" />
                            <asp:BoundField DataField="length" HeaderText="大小（字节）" />
                        </Columns>
                        <PagerTemplate>
                            <asp:LinkButton runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                            <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                            <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                            <asp:LinkButton runat="server" CommandName="Page" CommandArgument="Last" Text="末页" />
                            第 <asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" /> 页
                            每页 <asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem></asp:DropDownList> 行
                        </PagerTemplate>
                    </asp:GridView>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
    <script type="text/javascript">
        // Mono's page parser has no control for type="date": the date inputs are text inputs turned into date pickers.
        function pageLoad() { document.getElementById("dateTime1").type = "date"; document.getElementById("dateTime2").type = "date"; }
    </script>
</body>
</html>
