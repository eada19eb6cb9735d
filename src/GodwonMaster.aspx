<%@ Page Title="Godowns" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="GodwonMaster.aspx.cs" Inherits="RiceMillManagement.GodwonMaster" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Godown Master</h2>
    <div class="card">
        <div class="form-row"><label>Godown Name</label><asp:TextBox ID="txtGodownName" runat="server" /></div>
        <div class="form-row"><label>Type</label><asp:DropDownList ID="ddlType" runat="server">
            <asp:ListItem>Mill Godown</asp:ListItem>
            <asp:ListItem>Party Godown</asp:ListItem>
            <asp:ListItem>Rented</asp:ListItem>
        </asp:DropDownList></div>
        <div class="form-row"><label>Address</label><asp:TextBox ID="txtAddress" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></div>
    </div>
    <asp:GridView ID="gvGodown" runat="server" AutoGenerateColumns="false" CssClass="grid" DataKeyNames="GodownId"
        OnRowEditing="gvGodown_RowEditing" OnRowCancelingEdit="gvGodown_RowCancelingEdit"
        OnRowUpdating="gvGodown_RowUpdating" OnRowDeleting="gvGodown_RowDeleting">
        <Columns>
            <asp:BoundField DataField="GodownName" HeaderText="Godown" />
            <asp:BoundField DataField="GodownType" HeaderText="Type" />
            <asp:BoundField DataField="Address" HeaderText="Address" />
            <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" />
        </Columns>
    </asp:GridView>
</asp:Content>
