<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>BridaNix</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <form id="form1" runat="server">
        <div class="container" style="max-width: 420px; margin-top: 60px;">
            <h3 id="title1" runat="server" class="text-center"></h3>
            <h5 id="title2" runat="server" class="text-center text-secondary"></h5>
            <div id="announcement" runat="server" class="alert alert-info"></div>
            <div class="mb-2"><input id="txtUser" runat="server" type="text" class="form-control" placeholder="工号 / 座机 / 手机" /></div>
            <div class="mb-2"><input id="txtPwd" runat="server" type="password" class="form-control" placeholder="密码" /></div>
            <div class="mb-2 input-group">
                <input id="inputRandomCode" runat="server" type="text" class="form-control" placeholder="验证码" autocomplete="off" />
                <canvas id="randomCode" width="100" height="36" onclick="document.getElementById('form1').submit()" title="看不清，换一张"></canvas>
            </div>
            <div id="tips" runat="server" class="text-danger mb-2"></div>
            <asp:Button ID="ButtonLogin" runat="server" Text="登录" CssClass="btn btn-primary w-100" OnClick="ButtonLogin_Click" />
        </div>
    </form>
    <script type="text/javascript">
        var randomCode = "<%= NewRandomCode() %>";
        function ChangeImageRandomCode() {
            var canvas = document.getElementById("randomCode"), ctx = canvas.getContext("2d");
            ctx.fillStyle = "#eee"; ctx.fillRect(0, 0, canvas.width, canvas.height);
            ctx.font = "bold 22px monospace"; ctx.fillStyle = "#345";
            for (var j = 0; j < 4; j++) ctx.fillText(randomCode.charAt(j), 10 + j * 21, 26 + (j % 2 ? 3 : -3));
        }
        ChangeImageRandomCode();
    </script>
</body>
</html>
