<%@ Page Title="Varieties" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="VarietyMaster.aspx.cs" Inherits="RiceMillManagement.VarietyMaster" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Variety Master</h2>
    <div class="card">
        <asp:HiddenField ID="hfVarietyId" runat="server" />
        <div class="form-row"><label>Product</label><asp:DropDownList ID="ddlProduct" runat="server" /></div>
        <div class="form-row"><label>Variety Name</label><asp:TextBox ID="txtVariety" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" /></div>
    </div>
    <asp:GridView ID="gvVariety" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvVariety_RowCommand">
        <Columns>
            <asp:BoundField DataField="VarietyName" HeaderText="Variety" />
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="EditRow" CommandArgument='<%# Eval("VarietyId") %>' Text="Edit" />
                    <asp:LinkButton runat="server" CommandName="DeleteRow" CommandArgument='<%# Eval("VarietyId") %>' Text="Delete" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
