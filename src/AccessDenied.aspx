<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AccessDenied.aspx.cs" Inherits="RiceMillManagement.AccessDenied" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Access Denied</title><link href="Site.css" rel="stylesheet" /></head>
<body>
    <div class="card" style="width: 420px; margin: 80px auto;">
        <h2>Access Denied</h2>
        <p>The USB security key is missing. Insert the authorised USB key and reload the page.</p>
    </div>
</body>
</html>
