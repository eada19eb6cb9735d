<%@ Page Title="Parties" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PartyMaster.aspx.cs" Inherits="RiceMillManagement.PartyMaster" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Party Master</h2>
    <div class="card">
        <div class="form-row"><label>Party Name</label><asp:TextBox ID="txtPartyName" runat="server" /></div>
        <div class="form-row"><label>Type</label><asp:DropDownList ID="ddlType" runat="server">
            <asp:ListItem>Farmer</asp:ListItem>
            <asp:ListItem>Trader</asp:ListItem>
            <asp:ListItem>Society</asp:ListItem>
        </asp:DropDownList></div>
        <div class="form-row"><label>Narration</label><asp:TextBox ID="txtNarration" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></div>
    </div>
    <asp:GridView ID="gvParty" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvParty_RowCommand">
        <Columns>
            <asp:BoundField DataField="DisplayName" HeaderText="Party" />
            <asp:BoundField DataField="PartyType" HeaderText="Type" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="EditRow" CommandArgument='<%# Eval("PartyId") %>' Text="Edit" />
                    <asp:LinkButton runat="server" CommandName="DeleteRow" CommandArgument='<%# Eval("PartyId") %>' Text="Delete" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
