<%@ Page Title="Trading Deal" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="TradingDeal.aspx.cs" Inherits="RiceMillManagement.TradingDeal" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Trading Deal</h2>
    <div class="card">
        <asp:HiddenField ID="hfDealId" runat="server" />
        <div class="form-row"><label>Deal Date</label><asp:TextBox ID="txtDealDate" runat="server" /></div>
        <div class="form-row"><label>Expected Final Date</label><asp:TextBox ID="txtExpectedFinalDate" runat="server" /></div>
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlParty_SelectedIndexChanged" /></div>
        <div class="form-row"><label>Party Type</label><asp:TextBox ID="txtPartyType" runat="server" ReadOnly="true" /></div>
        <div class="form-row"><label>Broker</label><asp:DropDownList ID="ddlBroker" runat="server" /></div>
        <div class="form-row"><label>Product</label><asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" /></div>
        <div class="form-row"><label>Variety</label><asp:DropDownList ID="ddlVariety" runat="server" /></div>
        <div class="form-row"><label>Gross Weight</label><asp:TextBox ID="txtGrossWeight" runat="server" /></div>
        <div class="form-row"><label>Net Weight</label><asp:TextBox ID="txtNetWeight" runat="server" /></div>
        <div class="form-row"><label>Total Bags</label><asp:TextBox ID="txtBags" runat="server" /></div>
        <div class="form-row"><label>Rate</label><asp:TextBox ID="txtRate" runat="server" /></div>
        <div class="form-row"><label>Moisture %</label><asp:TextBox ID="txtMoisture" runat="server" /></div>
        <div class="form-row"><label>Receive Type</label>
            <asp:DropDownList ID="ddlReceiveType" runat="server">
                <asp:ListItem>Mill Delivery</asp:ListItem>
                <asp:ListItem>Party Godown</asp:ListItem>
            </asp:DropDownList></div>
        <div class="form-row"><label>Status</label>
            <asp:DropDownList ID="ddlStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlStatus_SelectedIndexChanged">
                <asp:ListItem>Pending</asp:ListItem>
                <asp:ListItem>Final</asp:ListItem>
            </asp:DropDownList></div>
        <div class="form-row"><label>Advance</label><asp:TextBox ID="txtAdvance" runat="server" /></div>
        <div class="form-row"><label>Final Date</label><asp:TextBox ID="txtFinalDate" runat="server" /></div>
        <div class="form-row"><label>Remarks</label><asp:TextBox ID="txtRemarks" runat="server" TextMode="MultiLine" /></div>
        <div class="form-row">
            <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" />
        </div>
    </div>
    <asp:GridView ID="gvDeals" runat="server" AutoGenerateColumns="false" CssClass="grid">
        <Columns>
            <asp:BoundField DataField="DealDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="ExpectedFinalDate" HeaderText="Expected Final" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:BoundField DataField="VarietyName" HeaderText="Variety" />
            <asp:BoundField DataField="TotalBags" HeaderText="Bags" />
            <asp:BoundField DataField="NetWeight" HeaderText="Net Weight" />
            <asp:BoundField DataField="Rate" HeaderText="Rate" />
            <asp:BoundField DataField="DealStatus" HeaderText="Status" />
            <asp:BoundField DataField="FinalDealDate" HeaderText="Final Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:TemplateField>
                <ItemTemplate><asp:Button ID="btnEdit" runat="server" Text="Edit" OnClick="btnEdit_Click" CommandArgument='<%# Eval("DealId") %>' /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
