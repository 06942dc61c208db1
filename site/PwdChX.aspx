<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.PwdChX" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>修改密码</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelMain" runat="server">
            <ContentTemplate>
                <div class="container mt-4" style="max-width: 420px;">
                    <h4>修改密码</h4>
                    <div class="mb-2"><input id="txtOldPwd" runat="server" type="password" class="form-control" placeholder="原密码" /></div>
                    <div class="mb-2"><input id="txtNewPwd" runat="server" type="password" class="form-control" placeholder="新密码（6-16位）" /></div>
                    <div class="mb-2"><input id="txtNewPwdConfirm" runat="server" type="password" class="form-control" placeholder="确认新密码" /></div>
                    <asp:Button ID="ButtonOk" runat="server" Text="确定" CssClass="btn btn-primary" OnClick="ButtonOk_Click" />
                    <asp:Button ID="ButtonCancel" runat="server" Text="取消" CssClass="btn btn-secondary" OnClick="ButtonCancel_Click" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
