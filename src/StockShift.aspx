<%@ Page Title="Stock Shift" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="StockShift.aspx.cs" Inherits="RiceMillManagement.StockShift" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Stock Shift</h2>
    <div class="card">
        <div class="form-row"><label>Date</label><asp:TextBox ID="txtDate" runat="server" placeholder="yyyy-mm-dd" /></div>
        <div class="form-row"><label>Product</label><asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" /></div>
        <div class="form-row"><label>From Godown</label><asp:DropDownList ID="ddlFrom" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlFrom_SelectedIndexChanged" /></div>
        <div class="form-row"><label>To Godown</label><asp:DropDownList ID="ddlTo" runat="server" /></div>
        <div class="form-row"><label>Available Bags</label><asp:TextBox ID="txtAvailableBags" runat="server" ReadOnly="true" Text="0" /></div>
        <div class="form-row"><label>Available Weight (Qtl)</label><asp:TextBox ID="txtAvailableWeight" runat="server" ReadOnly="true" Text="0.00" /></div>
        <div class="form-row"><label>Shift Bags</label><asp:TextBox ID="txtShiftBags" runat="server" /></div>
        <div class="form-row"><label>Shift Weight (Qtl)</label><asp:TextBox ID="txtShiftWeight" runat="server" /></div>
        <div class="form-row"><label>Remarks</label><asp:TextBox ID="txtRemarks" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnShift" runat="server" Text="Shift Stock" OnClick="btnShift_Click" /></div>
    </div>
    <asp:GridView ID="gvShift" runat="server" AutoGenerateColumns="false" CssClass="grid" EmptyDataText="No shifts yet">
        <Columns>
            <asp:BoundField DataField="ShiftDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:BoundField DataField="FromGodown" HeaderText="From" />
            <asp:BoundField DataField="ToGodown" HeaderText="To" />
            <asp:BoundField DataField="ShiftBags" HeaderText="Bags" />
            <asp:BoundField DataField="ShiftWeight" HeaderText="Weight (Qtl)" />
            <asp:BoundField DataField="Remarks" HeaderText="Remarks" />
        </Columns>
    </asp:GridView>
</asp:Content>
