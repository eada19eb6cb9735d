<%@ Page Title="Party Outstanding" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PartyOutstanding.aspx.cs" Inherits="RiceMillManagement.PartyOutstanding" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Party Outstanding</h2>
    <div class="card">
        <div class="form-row"><label>Party Name</label><asp:TextBox ID="txtSearch" runat="server" /></div>
        <div class="form-row"><label>From</label><asp:TextBox ID="txtFromDate" runat="server" placeholder="yyyy-mm-dd" />
            To <asp:TextBox ID="txtToDate" runat="server" placeholder="yyyy-mm-dd" /></div>
        <div class="form-row"><asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
            <asp:Button ID="btnExcel" runat="server" Text="Export to Excel" OnClick="btnExcel_Click" /></div>
    </div>
    <div class="card">
        Total Lena: <b><asp:Label ID="lblTotalLena" runat="server" /></b> &nbsp;|&nbsp;
        Total Dena: <b><asp:Label ID="lblTotalDena" runat="server" /></b> &nbsp;|&nbsp;
        Parties: <b><asp:Label ID="lblPartyCount" runat="server" /></b>
    </div>
    <asp:GridView ID="gvOutstanding" runat="server" AutoGenerateColumns="false" CssClass="grid" ShowFooter="true" OnRowDataBound="gvOutstanding_RowDataBound">
        <Columns>
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="LenaHai" HeaderText="Lena Hai" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="DenaHai" HeaderText="Dena Hai" DataFormatString="{0:N2}" />
        </Columns>
    </asp:GridView>
</asp:Content>
