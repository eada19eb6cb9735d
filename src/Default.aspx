<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="RiceMillManagement.Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Welcome</h2>
    <p><a href="Dashboard.aspx">Open the dashboard</a></p>
</asp:Content>
