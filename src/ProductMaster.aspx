<%@ Page Title="Products" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="ProductMaster.aspx.cs" Inherits="RiceMillManagement.ProductMaster" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Product Master</h2>
    <div class="card">
        <asp:HiddenField ID="hfProductId" runat="server" />
        <div class="form-row"><label>Product Name</label><asp:TextBox ID="txtProduct" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" /></div>
    </div>
    <asp:GridView ID="gvProduct" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvProduct_RowCommand">
        <Columns>
            <asp:BoundField DataField="ProductName" HeaderText="Product" />
            <asp:ButtonField CommandName="EditRow" Text="Edit" />
            <asp:ButtonField CommandName="DeleteRow" Text="Delete" />
        </Columns>
    </asp:GridView>
</asp:Content>
