<%@ Page Title="Database Backup" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="Backup.aspx.cs" Inherits="RiceMillManagement.Backup" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Database Backup</h2>
    <div class="card">
        <p>Writes a full backup of the database to D:\SQLBackup\LorroVikDB.bak, replacing the previous one.</p>
        <asp:Button ID="btnBackup" runat="server" Text="Backup Now" OnClick="btnBackup_Click" />
        <asp:Label ID="lblMsg" runat="server" />
    </div>
</asp:Content>
