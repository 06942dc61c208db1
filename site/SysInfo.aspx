<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.SysInfo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>系统信息</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <Triggers><asp:PostBackTrigger ControlID="ButtonRegister" /></Triggers>
            <ContentTemplate>
                <div class="container mt-3">
                    <h5>公告</h5>
                    <textarea name="TextAreaAnnouncement" class="form-control mb-2" rows="4"><%= Server.HtmlEncode(GetAnnouncement()) %></textarea>
                    <asp:Button ID="ButtonSubmit" runat="server" Text="保存公告" CssClass="btn btn-primary mb-4" OnClick="ButtonSubmit_Click" />
                    <h5>注册信息</h5>
                    <p><asp:Label ID="LabelRegisterInfo" runat="server" /> <asp:Label ID="LabelCompanyName" runat="server" /></p>
                    <div class="input-group mb-2">
                        <span class="input-group-text">申请码</span>
                        <input id="RegisterId" runat="server" type="text" class="form-control" readonly="readonly" />
                        <asp:Button ID="GenerateRequestCode" runat="server" Text="生成申请码" CssClass="btn btn-secondary" OnClick="GenerateRequestCode_Click" />
                    </div>
                    <div class="input-group mb-2">
                        <asp:FileUpload ID="FileUploadRegisterFile" runat="server" CssClass="form-control" />
                        <asp:Button ID="ButtonRegister" runat="server" Text="注册" CssClass="btn btn-success" OnClick="ButtonRegister_Click" />
                    </div>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
