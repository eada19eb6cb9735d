<%@ Page Title="Party Ledger" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PartyLedger.aspx.cs" Inherits="RiceMillManagement.PartyLedger" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Party Ledger</h2>
    <div class="card">
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlParty_SelectedIndexChanged" /></div>
        <div class="form-row"><label>From</label><asp:TextBox ID="txtFrom" runat="server" placeholder="yyyy-mm-dd" />
            To <asp:TextBox ID="txtTo" runat="server" placeholder="yyyy-mm-dd" />
            <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" /></div>
        <div class="form-row"><asp:CheckBox ID="chkShowHidden" runat="server" Text="Show hidden entries" AutoPostBack="true" OnCheckedChanged="chkShowHidden_CheckedChanged" /></div>
    </div>
    <div class="card">
        Overall Balance: <b><asp:Label ID="lblOverallBalance" runat="server" /></b> &nbsp;|&nbsp;
        Filter Balance: <b><asp:Label ID="lblFilterBalance" runat="server" /></b> &nbsp;|&nbsp;
        Transactions: <b><asp:Label ID="lblTotalTxn" runat="server" /></b>
    </div>
    <asp:GridView ID="gvLedger" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowDataBound="gvLedger_RowDataBound" OnRowCommand="gvLedger_RowCommand">
        <Columns>
            <asp:BoundField DataField="Date" HeaderText="Date" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="Particular" HeaderText="Particular" />
            <asp:BoundField DataField="AmountText" HeaderText="Amount" />
            <asp:TemplateField HeaderText="Balance"><ItemTemplate><asp:Label ID="lblRunningBalance" runat="server" /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="Actions">
                <ItemTemplate>
                    <asp:PlaceHolder runat="server" Visible='<%# Eval("TransactionId").ToString() != "" %>'>
                        <asp:Button ID="EditLedger" runat="server" Text="Edit" CommandName="EditLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                        <asp:Button ID="PrintLedger" runat="server" Text="Print" CommandName="PrintLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                        <asp:Button ID="HideLedger" runat="server" Text="Hide" Visible='<%# Eval("IsHidden").ToString() == "0" %>' CommandName="HideLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                        <asp:Button ID="ShowLedger" runat="server" Text="Show" Visible='<%# Eval("IsHidden").ToString() == "1" %>' CommandName="ShowLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                        <asp:Button ID="HideHotkeyLedger" runat="server" Text="Toggle" ToolTip="Hide/Show toggle" CommandName="HideHotkeyLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                        <asp:Button ID="DeleteLedger" runat="server" Text="Delete" OnClientClick="return confirm('Delete this entry permanently?');" CommandName="DeleteLedger" CommandArgument='<%# Eval("TransactionId") + "|" + Eval("Particular") %>' />
                    </asp:PlaceHolder>
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
