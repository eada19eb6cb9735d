<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Logout.aspx.cs" Inherits="RiceMillManagement.Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Logout</title></head>
<body>
    <form id="form1" runat="server">
        <p>You have been logged out.</p>
        <asp:Button ID="btnLogin" runat="server" Text="Login again" OnClick="btnLogin_Click" />
    </form>
</body>
</html>
