<%@ Page Title="Edit Purchase Entry" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PurchaseEntryEdit.aspx.cs" Inherits="RiceMillManagement.PurchaseEntryEdit" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Edit Purchase Entry (weights in quintal=kg, e.g. 83=19)</h2>
    <asp:HiddenField ID="hfEntryId" runat="server" />
    <div class="card">
        <h3>Truck / Kanta</h3>
        <div class="form-row"><label>Date</label><asp:TextBox ID="txtDate" runat="server" />
            <label>RTS No</label><asp:TextBox ID="txtRTS" runat="server" /></div>
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlParty_SelectedIndexChanged" />
            <label>Party Type</label><asp:DropDownList ID="ddlPartyType" runat="server">
                <asp:ListItem>Farmer</asp:ListItem><asp:ListItem>Trader</asp:ListItem><asp:ListItem>Society</asp:ListItem>
            </asp:DropDownList></div>
        <div class="form-row"><label>Broker</label><asp:DropDownList ID="ddlBroker" runat="server" />
            <label>Vehicle No</label><asp:TextBox ID="txtVehicle" runat="server" /></div>
        <div class="form-row"><label>Kanta Bags</label><asp:TextBox ID="txtTotalBags" runat="server" />
            <label>Truck Gross Weight</label><asp:TextBox ID="txtTruckGrossWeight" runat="server" /></div>
    </div>
    <div class="card">
        <h3>Bardana</h3>
        <div class="form-row"><label>Bardana Status</label><asp:DropDownList ID="ddlBardanaStatus" runat="server">
                <asp:ListItem>Deposit</asp:ListItem><asp:ListItem>Return</asp:ListItem><asp:ListItem>Buy</asp:ListItem>
            </asp:DropDownList></div>
        <div class="form-row"><label>Joot Bags</label><asp:TextBox ID="txtJootBags" runat="server" />
            <label>Plastic Bags</label><asp:TextBox ID="txtPlasticBags" runat="server" /></div>
        <div class="form-row"><label>Buy Joot Qty / Rate</label><asp:TextBox ID="txtBuyJootQty" runat="server" Width="60" /> <asp:TextBox ID="txtBuyJootRate" runat="server" Width="60" />
            <label>Buy Plastic Qty / Rate</label><asp:TextBox ID="txtBuyPlasticQty" runat="server" Width="60" /> <asp:TextBox ID="txtBuyPlasticRate" runat="server" Width="60" /></div>
        <div class="form-row"><label>Bardana Deduction (kg)</label><asp:TextBox ID="txtBardanaDed" runat="server" />
            <label>Dharmkata (kg)</label><asp:TextBox ID="txtDharmkata" runat="server" /></div>
        <div class="form-row"><label>Final Weight (Qtl)</label><asp:TextBox ID="txtFinalWeight" runat="server" />
            <label>Buy Bags Amount</label><asp:TextBox ID="txtBuyBagsTotalAmt" runat="server" /></div>
        <asp:Label ID="lblTotalDeductionKg" runat="server" Font-Bold="true" />
    </div>
    <div class="card">
        <h3>Products</h3>
        <div class="form-row">
            <asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" />
            <asp:DropDownList ID="ddlVariety" runat="server"><asp:ListItem Value="0">--Select Variety--</asp:ListItem></asp:DropDownList>
            Bags <asp:TextBox ID="txtGridBags" runat="server" Width="60" />
            Weight (83=19) <asp:TextBox ID="txtGridWeight" runat="server" Width="90" />
            Rate / Qtl <asp:TextBox ID="txtGridRate" runat="server" Width="80" />
            <asp:Button ID="btnAddProduct" runat="server" Text="Add" OnClick="lnkAddProduct_Click" />
        </div>
        <asp:GridView ID="gvProducts" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowDeleting="gvProducts_RowDeleting">
            <Columns>
                <asp:BoundField DataField="Product" HeaderText="Product" />
                <asp:BoundField DataField="Variety" HeaderText="Variety" />
                <asp:BoundField DataField="NoOfBags" HeaderText="Bags" />
                <asp:BoundField DataField="Weight" HeaderText="Weight" />
                <asp:BoundField DataField="Rate" HeaderText="Rate" DataFormatString="{0:0.00}" />
                <asp:BoundField DataField="TotalAmount" HeaderText="Amount" DataFormatString="{0:0.00}" />
                <asp:CommandField ShowDeleteButton="true" />
            </Columns>
        </asp:GridView>
        <div class="form-row"><label>Grid Bags</label><asp:TextBox ID="txtGridSummaryBags" runat="server" />
            <label>Grid Weight</label><asp:TextBox ID="txtGrossWeightKg" runat="server" /></div>
    </div>
    <div class="card">
        <h3>Amounts</h3>
        <div class="form-row"><label>Gross Amount</label><asp:TextBox ID="txtGrossAmount" runat="server" />
            <label>Net Amount</label><asp:TextBox ID="txtNetAmount" runat="server" /></div>
        <div class="form-row"><label>Moisture % / Amount</label><asp:TextBox ID="txtMoisture" runat="server" Width="60" /> <asp:TextBox ID="txtMoistureAmt" runat="server" Width="90" />
            <label>Discount % / Amount</label><asp:TextBox ID="txtDiscountPer" runat="server" Width="60" /> <asp:TextBox ID="txtDiscountAmt" runat="server" Width="90" /></div>
        <div class="form-row"><label>Dharmkata Amount</label><asp:TextBox ID="txtDharmkataAmt" runat="server" />
            <label>Hamali Rate / Amount</label><asp:TextBox ID="txtHamaliRate" runat="server" Width="60" /> <asp:TextBox ID="txtHamali" runat="server" Width="90" /></div>
        <div class="form-row"><label>Brokerage / Amount</label><asp:TextBox ID="txtBrokerage" runat="server" Width="60" /> <asp:TextBox ID="txtBrokerageAmt" runat="server" Width="90" />
            <label>Advance</label><asp:TextBox ID="txtAdvance" runat="server" /></div>
        <div class="form-row"><label>Final Amount</label><asp:TextBox ID="txtFinalAmount" runat="server" Font-Bold="true" />
            <label>Godown</label><asp:DropDownList ID="ddlGodown" runat="server" /></div>
        <div class="form-row"><label>Note</label><asp:TextBox ID="txtNote" runat="server" Width="420" /></div>
        <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" /> <a href="PurchEntryList.aspx">Back to list</a>
    </div>
</asp:Content>
