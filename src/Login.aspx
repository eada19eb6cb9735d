<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="RiceMillManagement.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Login - Rice Mill Management</title>
    <link href="Site.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <div class="card" style="width: 360px; margin: 80px auto;">
            <h2>Rice Mill Management</h2>
            <asp:HiddenField ID="hfUSB" runat="server" />
            <div class="form-row"><label>User Name</label><asp:TextBox ID="txtUserName" runat="server" /></div>
            <div class="form-row"><label>Password</label><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></div>
            <div class="form-row"><asp:Button ID="btnLogin" runat="server" Text="Login" OnClick="btnLogin_Click" /></div>
            <asp:Label ID="lblMsg" runat="server" ForeColor="Red" />
        </div>
    </form>
</body>
</html>
