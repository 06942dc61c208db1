<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Mng12" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>查詢數據</title>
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
                            <asp:TreeView ID="TreeViewTemplate" runat="server" OnSelectedNodeChanged="TreeViewTemplate_SelectedNodeChanged" SelectedNodeStyle-CssClass="fw-bold" />
                        </div>
                        <div class="col-10">
                            <div class="d-flex flex-wrap gap-2 mb-2 align-items-center">
                                <asp:DropDownList ID="DropDownListQuery" runat="server" CssClass="form-select form-select-sm w-auto">
                                    <asp:ListItem Value="STAFF_ID">工號</asp:ListItem>
                                    <asp:ListItem Value="NAME_OF_STAFF">姓名</asp:ListItem>
                                    <asp:ListItem Value="DEPT_CODE">部門</asp:ListItem>
                                </asp:DropDownList>
                                <asp:TextBox ID="TextBoxQuery" runat="server" CssClass="form-control form-control-sm w-auto" />
                                <asp:Button ID="ButtonQuery1" runat="server" Text="查詢" CssClass="btn btn-sm btn-primary" OnClick="ButtonQuery1_Click" />
                                <input type="text" id="dateTime1" runat="server" class="form-control form-control-sm w-auto" />～
                                <input type="text" id="dateTime2" runat="server" class="form-control form-control-sm w-auto" />
                                <asp:Button ID="ButtonQuery2" runat="server" Text="年月查詢" CssClass="btn btn-sm btn-primary" OnClick="ButtonQuery2_Click" />
                                <asp:Button ID="ButtonAddWesData" runat="server" Text="新增" CssClass="btn btn-sm btn-success" OnClick="ButtonAddWesData_Click" />
                                <asp:Button ID="ButtonDelete" runat="server" Text="刪除" CssClass="btn btn-sm btn-danger" OnClick="ButtonDelete_Click" />
                                <asp:Button ID="ButtonExportWesTb" runat="server" Text="匯出" CssClass="btn btn-sm btn-secondary" OnClick="ButtonExportWesTb_Click" />
                            </div>
                            <asp:GridView ID="GridViewWesTb" runat="server" CssClass="table table-sm table-bordered" DataKeyNames="INQUIRY_ID"
                                AllowPaging="true" PageSize="10" ShowFooter="true"
                                OnRowEditing="GridViewWesTb_RowEditing" OnRowUpdating="GridViewWesTb_RowUpdating" OnRowCancelingEdit="GridViewWesTb_RowCancelingEdit"
                                OnPageIndexChanging="GridViewWesTb_PageIndexChanging" OnRowCreated="GridViewWesTb_RowCreated"
                                OnDataBound="GridViewWesTb_DataBound" OnRowDataBound="GridViewWesTb_RowDataBound">
                                <Columns>
                                    <asp:TemplateField>
                                        <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                        <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="INQUIRY_ID" HeaderText="INQUIRY_ID" ReadOnly="true" />
                                    <asp:TemplateField>
                                        <ItemTemplate><asp:Button ID="ButtonEdit" runat="server" Text="編輯" CommandName="Edit" CssClass="btn btn-sm btn-link p-0" /></ItemTemplate>
                                        <EditItemTemplate>
                                            <asp:Button ID="ButtonAdd" runat="server" Text="更新" CommandName="Update" CssClass="btn btn-sm btn-link p-0" />
                                            <asp:Button ID="ButtonEdit" runat="server" Text="取消" CommandName="Cancel" CssClass="btn btn-sm btn-link p-0" />
                                            <asp:LinkButton ID="LinkButtonAddOk" runat="server" Text="確定" Visible="false" OnClick="LinkButtonAddOk_Click" />
                                            <asp:LinkButton ID="LinkButtonAddCancel" runat="server" Text="取消" Visible="false" OnClick="LinkButtonAddCancel_Click" />
                                        </EditItemTemplate>
                                    </asp:TemplateField>
                                </Columns>
                                <PagerTemplate>
                                    <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="上一頁" />
                                    <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="下一頁" />
                                    第 <asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" /> 頁
                                    每頁 <asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                        <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>50</asp:ListItem>
                                    </asp:DropDownList> 行
                                </PagerTemplate>
                            </asp:GridView>
                        </div>
                    </div>
                </div>
            </ContentTemplate>
            <Triggers><asp:PostBackTrigger ControlID="ButtonExportWesTb" /></Triggers>
        </asp:UpdatePanel>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
    <script type="text/javascript">
        // Mono's page parser has no control for type="month": the month inputs are text inputs turned into month pickers.
        function pageLoad() { document.getElementById("dateTime1").type = "month"; document.getElementById("dateTime2").type = "month"; }
    </script>
</body>
</html>
