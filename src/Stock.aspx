<%@ Page Title="Stock" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="Stock.aspx.cs" Inherits="RiceMillManagement.Stock" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Stock</h2>
    <div class="card">
        <div class="form-row"><label>Search product / godown</label><asp:TextBox ID="txtSearch" runat="server" AutoPostBack="true" OnTextChanged="txtSearch_TextChanged" /></div>
        <div class="form-row"><label>Total Bags</label><asp:Label ID="lblTotalItems" runat="server" /></div>
        <div class="form-row"><label>Total Weight (Qtl)</label><asp:Label ID="lblTotalQty" runat="server" /></div>
    </div>
    <asp:GridView ID="gvStock" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowDataBound="gvStock_RowDataBound" EmptyDataText="No stock found">
        <Columns>
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:BoundField DataField="GodownName" HeaderText="Godown" />
            <asp:BoundField DataField="TotalBags" HeaderText="Bags" />
            <asp:BoundField DataField="TotalWeight" HeaderText="Weight (Qtl)" DataFormatString="{0:N2}" />
        </Columns>
    </asp:GridView>
</asp:Content>
