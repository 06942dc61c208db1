<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Home" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>主页</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <div class="container mt-4">
            <h4>主页</h4>
            <p>欢迎使用 BridaNix 内部网。</p>
        </div>
    </form>
</body>
</html>
