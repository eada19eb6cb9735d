<%@ Page Title="Sale List" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="SaleEntryList.aspx.cs" Inherits="RiceMillManagement.SaleEntryList" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <style>.badge-f { color: #1a7f37; } .badge-t { color: #0550ae; } .badge-s { color: #8250df; }</style>
    <h2>Sale List</h2>
    <div class="card">
        <asp:TextBox ID="txtSearch" runat="server" placeholder="Party, vehicle or RTS no" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
        <asp:Button ID="btnReset" runat="server" Text="Reset" OnClick="btnReset_Click" />
        <a href="SaleEntry.aspx">New Sale</a>
        &nbsp; <asp:Label ID="lblCount" runat="server" />
    </div>
    <asp:GridView ID="gvList" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvList_RowCommand" OnRowDataBound="gvList_RowDataBound">
        <Columns>
            <asp:BoundField DataField="EntryId" HeaderText="No" />
            <asp:BoundField DataField="EntryDate" HeaderText="Date" DataFormatString="{0:dd-MM-yyyy}" />
            <asp:BoundField DataField="PartyName" HeaderText="Party" />
            <asp:TemplateField HeaderText="Type"><ItemTemplate><asp:Label ID="lblPartyType" runat="server" Text='<%# Eval("PartyType") %>' /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="VehicleNo" HeaderText="Vehicle" />
            <asp:BoundField DataField="ProductName" HeaderText="Products" />
            <asp:BoundField DataField="DesiGrossWeight" HeaderText="Gross (Qtl=Kg)" />
            <asp:BoundField DataField="DesiNetWeight" HeaderText="Net (Qtl=Kg)" />
            <asp:BoundField DataField="TotalBags" HeaderText="Bags" />
            <asp:BoundField DataField="FinalAmount" HeaderText="Final Amount" DataFormatString="{0:N2}" />
            <asp:TemplateField>
                <ItemTemplate>
                    <a href='SaleEdit.aspx?id=<%# Eval("EntryId") %>'>Edit</a>
                    <asp:Button ID="btnPrint" runat="server" Text="Print" CommandName="PrintRow" CommandArgument='<%# Eval("EntryId") %>' />
                    <asp:Button ID="btnDelete" runat="server" Text="Delete" CommandName="DeleteRow" CommandArgument='<%# Eval("EntryId") %>' OnClientClick="return confirm('Delete this sale?');" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
