<%@ Page Title="Payment Receive" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PaymentReceive.aspx.cs" Inherits="RiceMillManagement.PaymentReceive" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Payment Receive</h2>
    <div class="card">
        <div class="form-row"><label>Date</label><asp:TextBox ID="txtDate" runat="server" required="required" /></div>
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" /></div>
        <div class="form-row"><label>Amount</label><asp:TextBox ID="txtAmount" runat="server" required="required" /></div>
        <div class="form-row"><label>Mode</label><asp:DropDownList ID="ddlMode" runat="server">
            <asp:ListItem>Cash</asp:ListItem><asp:ListItem>Bank</asp:ListItem><asp:ListItem>UPI</asp:ListItem><asp:ListItem>Cheque</asp:ListItem>
        </asp:DropDownList></div>
        <div class="form-row"><label>Remarks</label><asp:TextBox ID="txtRemarks" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="💾 Save Payment" OnClick="btnSave_Click" /></div>
    </div>
    <asp:GridView ID="gvPayment" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvPayment_RowCommand">
        <Columns>
            <asp:BoundField DataField="TransactionDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:BoundField DataField="Amount" HeaderText="Amount" DataFormatString="{0:N2}" />
            <asp:BoundField DataField="PaymentMode" HeaderText="Mode" />
            <asp:BoundField DataField="Remarks" HeaderText="Remarks" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:Button ID="btnEdit" runat="server" Text="Edit" CommandName="EditRow" CommandArgument='<%# Eval("TransactionId") %>' />
                    <asp:Button ID="btnDelete" runat="server" Text="Delete" CommandName="DeleteRow" CommandArgument='<%# Eval("TransactionId") %>' OnClientClick="return confirm('Delete this payment?');" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
