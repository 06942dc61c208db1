<%@ Page Language="C#" AutoEventWireup="true" Inherits="BridaNix.Frame" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>BridaNix</title>
    <link href="lib/bootstrap.min.css" rel="stylesheet" />
    <style>#navbarUl a { color: #fff; margin-right: 1em; text-decoration: none; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <nav class="navbar navbar-expand navbar-dark bg-dark px-3">
            <span id="title1" runat="server" class="navbar-brand"></span>
            <ul id="navbarUl" runat="server" class="navbar-nav me-auto"></ul>
            <span id="admin" runat="server" class="dropdown" style="display: none;">
                <a class="nav-link dropdown-toggle text-light" href="#" data-bs-toggle="dropdown">管理</a>
                <ul class="dropdown-menu">
                    <li><a class="dropdown-item" href="Staff12.aspx?1" target="mainIframe">部门与员工</a></li>
                    <li><a class="dropdown-item" href="Role.aspx?1" target="mainIframe">部门权限</a></li>
                    <li><a class="dropdown-item" href="Tmpl.aspx" target="mainIframe">监测模板</a></li>
                    <li><a class="dropdown-item" href="Upld12.aspx?1" target="mainIframe">数据上传</a></li>
                    <li><a class="dropdown-item" href="Mng12.aspx?1" target="mainIframe">查询数据</a></li>
                    <li><a class="dropdown-item" href="View23.aspx?0001" target="mainIframe">受注データ</a></li>
                    <li><a class="dropdown-item" href="MsgX.aspx?1" target="mainIframe">留言反馈</a></li>
                    <li><a class="dropdown-item" href="PwdChX.aspx?1" target="mainIframe">修改密码</a></li>
                    <li><a class="dropdown-item" href="Backup.aspx" target="mainIframe">数据备份</a></li>
                    <li><a class="dropdown-item" href="SysInfo.aspx" target="mainIframe">系统信息</a></li>
                </ul>
            </span>
            <span class="navbar-text text-light ms-3">用户：<span id="title2" runat="server"></span></span>
            <a class="nav-link text-light ms-3" href="Default.aspx">退出</a>
        </nav>
        <iframe id="mainIframe" name="mainIframe" runat="server" style="width: 100%; height: calc(100vh - 60px); border: 0;"></iframe>
    </form>
    <script src="lib/bootstrap.bundle.min.js"></script>
</body>
</html>
