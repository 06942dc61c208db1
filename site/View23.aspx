<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.View23" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>受注データ</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <Triggers><asp:PostBackTrigger ControlID="ButtonExportWesTb" /></Triggers>
            <ContentTemplate>
                <div class="container-fluid mt-3">
                    <h4>受注データ</h4>
                    <table class="table table-sm table-bordered w-auto">
                        <tr><th>社員番号</th><td><asp:Label ID="LabelWorkNumber" runat="server" /></td>
                            <th>氏名</th><td><asp:Label ID="LabelUserName" runat="server" /></td>
                            <th>部署</th><td><asp:Label ID="LabelDepartment" runat="server" /></td></tr>
                        <tr><th>電話</th><td><asp:Label ID="LabelTel" runat="server" /></td>
                            <th>携帯</th><td><asp:Label ID="LabelMobile" runat="server" /></td>
                            <th>メール</th><td><asp:Label ID="LabelEmail" runat="server" /></td></tr>
                    </table>
                    <div class="row g-2 align-items-center mb-2">
                        <div class="col-auto"><asp:DropDownList ID="DropDownListTemplate" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="DropDownListTemplate_SelectedIndexChanged" /></div>
                        <div class="col-auto">売上登録日</div>
                        <div class="col-auto"><input id="dateTime1" runat="server" type="text" class="form-control" placeholder="yyyy-mm" /></div>
                        <div class="col-auto">出荷完了日</div>
                        <div class="col-auto"><input id="dateTime2" runat="server" type="text" class="form-control" placeholder="yyyy-mm" /></div>
                        <div class="col-auto"><asp:Button ID="ButtonQuery" runat="server" Text="検索" CssClass="btn btn-primary" OnClick="ButtonQuery_Click" /></div>
                        <div class="col-auto"><asp:Button ID="ButtonExportWesTb" runat="server" Text="Excel出力" CssClass="btn btn-success" OnClick="ButtonExportWesTb_Click" /></div>
                    </div>
                    <asp:GridView ID="GridViewWesTb" runat="server" AutoGenerateColumns="false" DataKeyNames="ID,RowGUID" AllowPaging="true" PageSize="10"
                        CssClass="table table-sm table-striped table-bordered" OnPageIndexChanging="GridViewWesTb_PageIndexChanging"
                        OnRowCreated="GridViewWesTb_RowCreated" OnDataBound="GridViewWesTb_DataBound">
                        <Columns>
                            <asp:TemplateField>
                                <HeaderTemplate><asp:CheckBox ID="CheckBoxSelectAll" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelectAll_CheckedChanged" /></HeaderTemplate>
                                <ItemTemplate><asp:CheckBox ID="CheckBoxSelect" runat="server" AutoPostBack="true" OnCheckedChanged="CheckBoxSelect_CheckedChanged" /></ItemTemplate>
                            </asp:TemplateField>
                            <asp:BoundField DataField="ID" HeaderText="No." />
                            <asp:BoundField DataField="受注番号" HeaderText="受注番号" />
                            <asp:BoundField DataField="得意先名" HeaderText="得意先名" />
                            <asp:BoundField DataField="品名" HeaderText="品名" />
                            <asp:BoundField DataField="担当者コード" HeaderText="担当者コード" />
                            <asp:BoundField DataField="売上登録日" HeaderText="売上登録日" />
                            <asp:BoundField DataField="出荷完了日" HeaderText="出荷完了日" />
                            <asp:BoundField DataField="数量" HeaderText="数量" />
                            <asp:BoundField DataField="金額" HeaderText="金額" ItemStyle-HorizontalAlign="Right" />
                        </Columns>
                        <PagerTemplate>
                            <asp:LinkButton ID="LinkButtonFirst" runat="server" CommandName="Page" CommandArgument="First" Text="先頭" />
                            <asp:LinkButton ID="LinkButtonPrev" runat="server" CommandName="Page" CommandArgument="Prev" Text="前へ" />
                            <asp:LinkButton ID="LinkButtonNext" runat="server" CommandName="Page" CommandArgument="Next" Text="次へ" />
                            <asp:LinkButton ID="LinkButtonLast" runat="server" CommandName="Page" CommandArgument="Last" Text="最後" />
                            ページ <asp:DropDownList ID="DropDownListGo" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGo_SelectedIndexChanged" />
                            件数 <asp:DropDownList ID="DropDownListPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListPageSize_SelectedIndexChanged">
                                <asp:ListItem>5</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>50</asp:ListItem>
                            </asp:DropDownList>
                        </PagerTemplate>
                    </asp:GridView>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
    <script type="text/javascript">
        // Mono's page parser has no control for type="month": the month inputs are text inputs turned into month pickers.
        function pageLoad() { document.getElementById("dateTime1").type = "month"; document.getElementById("dateTime2").type = "month"; }
    </script>
</body>
</html>
