<%@ Page Title="Brokers" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="BrokerMaster.aspx.cs" Inherits="RiceMillManagement.BrokerMaster" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Broker Master</h2>
    <div class="card">
        <asp:HiddenField ID="hfBrokerId" runat="server" />
        <div class="form-row"><label>Broker Name</label><asp:TextBox ID="txtBroker" runat="server" /></div>
        <div class="form-row"><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnClear" runat="server" Text="Clear" OnClick="btnClear_Click" /></div>
    </div>
    <asp:GridView ID="gvBroker" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowCommand="gvBroker_RowCommand">
        <Columns>
            <asp:BoundField DataField="BrokerName" HeaderText="Broker" />
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:LinkButton runat="server" CommandName="EditRow" CommandArgument='<%# Eval("BrokerId") %>' Text="Edit" />
                    <asp:LinkButton runat="server" CommandName="DeleteRow" CommandArgument='<%# Eval("BrokerId") %>' Text="Delete" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
