<%@ Page Title="Bardana Ledger" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PartyBardanaLedger.aspx.cs" Inherits="RiceMillManagement.PartyBardanaLedger" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Party Bardana Ledger</h2>
    <div class="card">
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlParty_SelectedIndexChanged" /></div>
        <div class="form-row"><label>Bag Type</label><asp:DropDownList ID="ddlType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlType_SelectedIndexChanged">
            <asp:ListItem Value="All">All</asp:ListItem>
            <asp:ListItem Value="Joot">Joot</asp:ListItem>
            <asp:ListItem Value="Plastic">Plastic</asp:ListItem>
        </asp:DropDownList></div>
    </div>
    <div class="card">
        <div class="form-row"><label>Total In</label><asp:TextBox ID="txtIn" runat="server" ReadOnly="true" />
            Total Out <asp:TextBox ID="txtOut" runat="server" ReadOnly="true" /></div>
        <div class="form-row"><label>Joot Balance</label><asp:TextBox ID="txtJootBalance" runat="server" ReadOnly="true" />
            Plastic Balance <asp:TextBox ID="txtPlasticBalance" runat="server" ReadOnly="true" /></div>
        <div class="form-row"><label>Balance</label><asp:TextBox ID="txtBalance" runat="server" ReadOnly="true" /></div>
    </div>
    <asp:GridView ID="gvLedger" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowDataBound="gvLedger_RowDataBound">
        <Columns>
            <asp:BoundField DataField="EntryDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="EntrySource" HeaderText="Source" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="StatusType" HeaderText="Status" />
            <asp:BoundField DataField="JootBags" HeaderText="Joot" />
            <asp:BoundField DataField="PlasticBags" HeaderText="Plastic" />
            <asp:BoundField DataField="InQty" HeaderText="In" />
            <asp:BoundField DataField="OutQty" HeaderText="Out" />
            <asp:BoundField DataField="Balance" HeaderText="Balance" />
            <asp:BoundField DataField="Remarks" HeaderText="Remarks" />
        </Columns>
    </asp:GridView>
</asp:Content>
