<%@ Page Title="Dashboard" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="Dashboard.aspx.cs" Inherits="RiceMillManagement.Dashboard" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Dashboard</h2>
    <div id="divMaster" runat="server" class="card">
        <h3>Master Data</h3>
        <a href="ProductMaster.aspx">Products</a> |
        <a href="VarietyMaster.aspx">Varieties</a> |
        <a href="BrokerMaster.aspx">Brokers</a> |
        <a href="GodwonMaster.aspx">Godowns</a> |
        <a href="PartyMaster.aspx">Parties</a>
    </div>
    <div class="card">
        <h3>Transactions</h3>
        <a href="PurchaseEntry.aspx">Purchase Entry</a> |
        <a href="PurchEntryList.aspx">Purchase List</a> |
        <a href="SaleEntry.aspx">Sale Entry</a> |
        <a href="SaleEntryList.aspx">Sale List</a> |
        <a href="PaymentPay.aspx">Payment Pay</a> |
        <a href="PaymentReceive.aspx">Payment Receive</a> |
        <a href="TradingDeal.aspx">Trading Deal</a>
    </div>
    <div class="card">
        <h3>Reports and Stock</h3>
        <a href="PartyLedger.aspx">Party Ledger</a> |
        <a href="PartyOutstanding.aspx">Party Outstanding</a> |
        <a href="PartyBardanaLedger.aspx">Bardana Ledger</a> |
        <a href="BrokerLedger.aspx">Broker Ledger</a> |
        <a href="Daybook.aspx">Daybook</a> |
        <a href="Stock.aspx">Stock</a> |
        <a href="StockShift.aspx">Stock Shift</a>
    </div>
    <a id="btnBackup" runat="server" href="Backup.aspx">Database Backup</a>
</asp:Content>
