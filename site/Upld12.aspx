<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Upld12" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>数据上传</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <Triggers>
                <asp:PostBackTrigger ControlID="LinkButtonDownloadTemplate" />
                <asp:PostBackTrigger ControlID="ButtonWesTbUpload" />
            </Triggers>
            <ContentTemplate>
                <div class="container-fluid mt-3">
                    <h4>数据上传</h4>
                    <div class="row g-2 align-items-center mb-2">
                        <div class="col-auto">模板</div>
                        <div class="col-auto"><asp:DropDownList ID="DropDownListTemplate" runat="server" CssClass="form-select" /></div>
                        <div class="col-auto"><asp:LinkButton ID="LinkButtonDownloadTemplate" runat="server" Text="下载模板" OnClick="LinkButtonDownloadTemplate_Click" /></div>
                    </div>
                    <div class="row g-2 align-items-center mb-2">
                        <div class="col-auto"><asp:FileUpload ID="FileUploadWesTb" runat="server" CssClass="form-control" accept=".xls,.xlsx" /></div>
                        <div class="col-4"><textarea id="TextAreaNote" runat="server" class="form-control" rows="1" placeholder="备注"></textarea></div>
                        <div class="col-auto"><asp:Button ID="ButtonWesTbUpload" runat="server" Text="上传" CssClass="btn btn-primary" OnClick="ButtonWesTbUpload_Click" /></div>
                    </div>
                    <div class="row g-2 align-items-center mb-2">
                        <div class="col-auto"><input id="dateTime1" runat="server" type="text" class="form-control" placeholder="yyyy-MM-dd" /></div>
                        <div class="col-auto">至</div>
                        <div class="col-auto"><input id="dateTime2" runat="server" type="text" class="form-control" placeholder="yyyy-MM-dd" /></div>
                        <div class="col-auto"><asp:Button ID="ButtonQuery" runat="server" Text="查询" CssClass="btn btn-secondary" OnClick="ButtonQuery_Click" /></div>
                        <div class="col-auto"><asp:Button ID="ButtonDelete" runat="server" Text="删除" CssClass="btn btn-danger" OnClick="ButtonDelete_Click" OnClientClick="return confirm('确定删除所选批次？');" /></div>
                    </div>
                    <asp:GridView ID="GridViewRecord" runat="server" AutoGenerateColumns="False" DataKeyNames="FieldListId" AllowPaging="True" PageSize="10"
                        CssClass="table table-sm table-bordered" OnRowEditing="GridViewRecord_RowEditing" OnRowUpdating="GridViewRecord_RowUpdating"
                        OnRowCancelingEdit="GridViewRecord_RowCancelingEdit" OnPageIndexChanging="GridViewRecord_PageIndexChanging"
                        OnDataBound="GridViewRecord_DataBound" OnRowDataBound="GridViewRecord_RowDataBound">
                        <Columns>
                            <asp:TemplateField>
                                <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="True" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                            </asp:TemplateField>
                            <asp:BoundField DataField="FieldListId" HeaderText="编号" ReadOnly="True" />
                            <asp:TemplateField HeaderText="批次">
                                <ItemTemplate><a href='<%# GetDownloadHref(Eval("UploadTime").ToString()) %>'><%# Eval("BatchName") %></a></ItemTemplate>
                                <EditItemTemplate><asp:TextBox ID="TextBoxBatchName" runat="server" Text='<%# Bind("BatchName") %>' /></EditItemTemplate>
                            </asp:TemplateField>
                            <asp:BoundField DataField="TemplateName" HeaderText="模板" ReadOnly="True" />
                            <asp:TemplateField HeaderText="上传时间">
                                <ItemTemplate><asp:Label ID="LabelUploadTime" runat="server" Text='<%# Eval("UploadTime") %>' /></ItemTemplate>
                            </asp:TemplateField>
                            <asp:BoundField DataField="Note" HeaderText="备注" />
                            <asp:CommandField ShowEditButton="True" EditText="编辑" UpdateText="更新" CancelText="取消" />
                        </Columns>
                        <PagerTemplate>
                            <asp:LinkButton ID="LinkButtonFirst" runat="server" CommandName="Page" CommandArgument="First" Text="首页" />
                            <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="上一页" />
                            <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="下一页" />
                            <asp:LinkButton ID="LinkButtonLast" runat="server" CommandName="Page" CommandArgument="Last" Text="末页" />
                            第<asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="True" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />页
                            每页<asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="True" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                <asp:ListItem>5</asp:ListItem>
                                <asp:ListItem>10</asp:ListItem>
                                <asp:ListItem>20</asp:ListItem>
                                <asp:ListItem>50</asp:ListItem>
                            </asp:DropDownList>条
                        </PagerTemplate>
                    </asp:GridView>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
    <script type="text/javascript">
        // Mono's parser maps no server control to input type="date": the date inputs are rendered as text and turned into date pickers
        function pageLoad() { document.getElementById("dateTime1").type = "date"; document.getElementById("dateTime2").type = "date"; }
    </script>
</body>
</html>
