<%@ Page Title="Broker Ledger" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="BrokerLedger.aspx.cs" Inherits="RiceMillManagement.BrokerLedger" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Broker Ledger</h2>
    <div class="card">
        <div class="form-row"><label>Broker</label><asp:DropDownList ID="ddlBroker" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlBroker_SelectedIndexChanged" /></div>
        <div class="form-row"><label>Plus</label><asp:TextBox ID="txtPlus" runat="server" ReadOnly="true" />
            Minus <asp:TextBox ID="txtMinus" runat="server" ReadOnly="true" />
            Balance <asp:TextBox ID="txtBalance" runat="server" ReadOnly="true" /></div>
    </div>
    <asp:GridView ID="gvLedger" runat="server" AutoGenerateColumns="false" CssClass="grid">
        <Columns>
            <asp:BoundField DataField="EntryDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="EntryType" HeaderText="Type" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="NetWeight" HeaderText="Net Weight" />
            <asp:BoundField DataField="Brokerage" HeaderText="Brokerage" />
            <asp:BoundField DataField="PlusAmt" HeaderText="Plus" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="MinusAmt" HeaderText="Minus" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="Balance" HeaderText="Balance" DataFormatString="{0:N2}" />
        </Columns>
    </asp:GridView>
</asp:Content>
