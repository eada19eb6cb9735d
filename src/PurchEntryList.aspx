<%@ Page Title="Purchase List" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="PurchEntryList.aspx.cs" Inherits="RiceMillManagement.PurchEntryList" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .badge-f, .badge-t, .badge-s, .badge { color: #fff; padding: 1px 6px; border-radius: 3px; background: #777; }
        .badge-f { background: #2e7d32; } .badge-t { background: #1565c0; } .badge-s { background: #8e24aa; }
    </style>
    <h2>Purchase Entries</h2>
    <div class="card">
        From <asp:TextBox ID="txtFromDate" runat="server" />
        To <asp:TextBox ID="txtToDate" runat="server" />
        <asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" />
        <asp:DropDownList ID="ddlVariety" runat="server" />
        <asp:TextBox ID="txtSearch" runat="server" placeholder="Party / vehicle / RTS" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
        <asp:Button ID="btnReset" runat="server" Text="Reset" OnClick="btnReset_Click" />
        <a href="PurchaseEntry.aspx">New Entry</a>
    </div>
    <asp:Label ID="lblCount" runat="server" Font-Bold="true" />
    <asp:GridView ID="gvList" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvList_RowCommand" OnRowDataBound="gvList_RowDataBound">
        <Columns>
            <asp:BoundField DataField="EntryDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:TemplateField HeaderText="Type">
                <ItemTemplate><asp:Label ID="lblPartyType" runat="server" Text='<%# Eval("PartyType") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="ProductName" HeaderText="Products" />
            <asp:BoundField DataField="VarietyName" HeaderText="Varieties" />
            <asp:BoundField DataField="DesiGrossWeight" HeaderText="Gross Wt" />
            <asp:BoundField DataField="DesiNetWeight" HeaderText="Net Wt" />
            <asp:BoundField DataField="TotalBags" HeaderText="Bags" />
            <asp:BoundField DataField="FinalAmount" HeaderText="Final Amount" DataFormatString="{0:0.00}" />
            <asp:HyperLinkField Text="Edit" DataNavigateUrlFields="EntryId" DataNavigateUrlFormatString="PurchaseEntryEdit.aspx?id={0}" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:Button runat="server" Text="Print" CommandName="PrintRow" CommandArgument='<%# Eval("EntryId") %>' />
                    <asp:Button runat="server" Text="Delete" CommandName="DeleteRow" CommandArgument='<%# Eval("EntryId") %>' OnClientClick="return confirm('Delete this entry?');" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
