<%@ Page Title="Daybook" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="Daybook.aspx.cs" Inherits="RiceMillManagement.Daybook" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Daybook</h2>
    <div class="card">
        <div class="form-row"><label>From</label><asp:TextBox ID="txtFromDate" runat="server" placeholder="yyyy-mm-dd" />
            To <asp:TextBox ID="txtToDate" runat="server" placeholder="yyyy-mm-dd" /></div>
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" /></div>
        <div class="form-row"><label>Product</label><asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" />
            Variety <asp:DropDownList ID="ddlVariety" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" /></div>
    </div>
    <div class="card">
        Receipt: <b><asp:Label ID="lblReceipt" runat="server" /></b> &nbsp;|&nbsp;
        Payment: <b><asp:Label ID="lblPayment" runat="server" /></b> &nbsp;|&nbsp;
        Balance: <b><asp:Label ID="lblBalance" runat="server" /></b><br />
        Avg Purchase Rate: <b><asp:Label ID="lblPurchaseAvg" runat="server" /></b> &nbsp;|&nbsp;
        Avg Sale Rate: <b><asp:Label ID="lblSaleAvg" runat="server" /></b> &nbsp;|&nbsp;
        Margin: <b><asp:Label ID="lblMargin" runat="server" /></b>
    </div>
    <asp:GridView ID="gvDayBook" runat="server" AutoGenerateColumns="false" CssClass="grid">
        <Columns>
            <asp:BoundField DataField="EntryDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="EntryType" HeaderText="Type" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:BoundField DataField="VarietyName" HeaderText="Variety" />
            <asp:BoundField DataField="TotalBags" HeaderText="Bags" />
            <asp:BoundField DataField="NetWeight" HeaderText="Net Weight" />
            <asp:BoundField DataField="Rate" HeaderText="Rate" />
            <asp:BoundField DataField="AvgPurchaseRate" HeaderText="Avg Purchase Rate" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="AvgSaleRate" HeaderText="Avg Sale Rate" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="AmountIn" HeaderText="In" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="AmountOut" HeaderText="Out" DataFormatString="{0:N2}" />
        </Columns>
    </asp:GridView>
</asp:Content>
