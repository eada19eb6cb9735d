<%@ Page Title="Edit Sale" Language="C#" MasterPageFile="~/Site1.Master" AutoEventWireup="true" CodeBehind="SaleEdit.aspx.cs" Inherits="RiceMillManagement.SaleEdit" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <script>
        // SaleEdit.CalculateValues on the client: weights in quintal=kg ("45=50"), rates per quintal
        function calculateSale() {
            var f = function (id) { return document.querySelector('[id$="_' + id + '"]'); };
            var v = function (id, d) { var x = parseFloat(f(id).value); return isNaN(x) ? d : x; };
            var put = function (id, x) { f(id).value = x.toFixed(2); };
            var r = function (x) { var i = Math.floor(x), d = x - i; return d > 0.5 || (d == 0.5 && i % 2) ? i + 1 : i; };
            var p = f('txtTruckGrossWeight').value.replace('-', '=').split('=');
            var gross = (parseFloat(p[0]) || 0) + (parseFloat(p[1]) || 0) / 100;
            var kata = gross > 0 && gross <= 40 ? 50 : gross > 40 && gross <= 80 ? 70 : 100;
            var sub = 0;
            document.querySelectorAll('[id$="_gvProducts"] td.amt').forEach(function (c) { sub += parseFloat(c.textContent) || 0; });
            var ham = v('txtTotalBags', 0) * v('txtHamaliRate', 4), brk = gross * v('txtBrokerage', 3);
            var buy = v('txtBuyJootQty', 0) * v('txtBuyJootRate', 0) + v('txtBuyPlasticQty', 0) * v('txtBuyPlasticRate', 0);
            var fin = sub - (ham + kata - brk) - v('txtAdvance', 0) - v('txtDiscountAmt', 0) + buy;
            put('txtBardanaDed', 0); put('txtDharmkata', 0); put('txtDharmkataAmt', kata); put('txtFinalWeight', gross);
            f('lblTotalDeductionKg').textContent = 'Total Weight Deduction: 0.00 Kg (Gross Weight Is Main)';
            put('txtGrossAmount', r(sub)); put('txtNetAmount', r(sub)); put('txtHamali', r(ham));
            put('txtBrokerageAmt', r(brk)); put('txtBuyBagsTotalAmt', r(buy)); put('txtFinalAmount', fin > 0 ? r(fin) : 0);
        }
    </script>
    <h2>Edit Sale</h2>
    <asp:HiddenField ID="hfEntryId" runat="server" />
    <div class="card" onchange="if (event.target.tagName == 'INPUT') calculateSale();">
        <div class="form-row"><label>Date</label><asp:TextBox ID="txtDate" runat="server" placeholder="yyyy-mm-dd" /></div>
        <div class="form-row"><label>Party</label><asp:DropDownList ID="ddlParty" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlParty_SelectedIndexChanged" /></div>
        <div class="form-row"><label>Party Type</label><asp:DropDownList ID="ddlPartyType" runat="server">
            <asp:ListItem>Farmer</asp:ListItem><asp:ListItem Selected="True">Trader</asp:ListItem><asp:ListItem>Society</asp:ListItem></asp:DropDownList></div>
        <div class="form-row"><label>Broker</label><asp:DropDownList ID="ddlBroker" runat="server" /></div>
        <div class="form-row"><label>RTS No</label><asp:TextBox ID="txtRTS" runat="server" /></div>
        <div class="form-row"><label>Vehicle No</label><asp:TextBox ID="txtVehicle" runat="server" /></div>
        <div class="form-row"><label>Total Bags</label><asp:TextBox ID="txtTotalBags" runat="server" /></div>
        <div class="form-row"><label>Gross Weight (Qtl=Kg)</label><asp:TextBox ID="txtTruckGrossWeight" runat="server" /></div>
        <div class="form-row"><label>Bardana Status</label><asp:DropDownList ID="ddlBardanaStatus" runat="server">
            <asp:ListItem>Sale</asp:ListItem><asp:ListItem>Deposit</asp:ListItem><asp:ListItem>Return</asp:ListItem></asp:DropDownList></div>
        <div class="form-row"><label>Joot / Plastic Bags</label><asp:TextBox ID="txtJootBags" runat="server" /> <asp:TextBox ID="txtPlasticBags" runat="server" /></div>
        <div class="form-row"><label>Buy Joot Qty / Rate</label><asp:TextBox ID="txtBuyJootQty" runat="server" /> <asp:TextBox ID="txtBuyJootRate" runat="server" /></div>
        <div class="form-row"><label>Buy Plastic Qty / Rate</label><asp:TextBox ID="txtBuyPlasticQty" runat="server" /> <asp:TextBox ID="txtBuyPlasticRate" runat="server" /></div>
        <div class="form-row"><label>Bags Bought Amount</label><asp:TextBox ID="txtBuyBagsTotalAmt" runat="server" /></div>
        <div class="form-row"><label>Bardana / Dharmkata (Kg)</label><asp:TextBox ID="txtBardanaDed" runat="server" /> <asp:TextBox ID="txtDharmkata" runat="server" /></div>
        <div class="form-row"><label>Final Weight (Qtl)</label><asp:TextBox ID="txtFinalWeight" runat="server" /></div>
        <asp:Label ID="lblTotalDeductionKg" runat="server" />
    </div>
    <div class="card">
        <h3>Products</h3>
        <div class="form-row">
            <asp:DropDownList ID="ddlProduct" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProduct_SelectedIndexChanged" />
            <asp:DropDownList ID="ddlVariety" runat="server" />
            Bags <asp:TextBox ID="txtGridBags" runat="server" Width="60" />
            Weight (Qtl=Kg) <asp:TextBox ID="txtGridWeight" runat="server" Width="90" />
            Rate / Qtl <asp:TextBox ID="txtGridRate" runat="server" Width="80" />
            <asp:Button ID="btnAddProduct" runat="server" Text="Add" OnClick="lnkAddProduct_Click" />
        </div>
        <asp:GridView ID="gvProducts" runat="server" AutoGenerateColumns="false" CssClass="grid" OnRowDeleting="gvProducts_RowDeleting">
            <Columns>
                <asp:BoundField DataField="Product" HeaderText="Product" />
                <asp:BoundField DataField="Variety" HeaderText="Variety" />
                <asp:BoundField DataField="NoOfBags" HeaderText="Bags" />
                <asp:BoundField DataField="Weight" HeaderText="Weight (Qtl=Kg)" />
                <asp:BoundField DataField="Rate" HeaderText="Rate" DataFormatString="{0:0.00}" />
                <asp:BoundField DataField="TotalAmount" HeaderText="Amount" DataFormatString="{0:0.00}" ItemStyle-CssClass="amt" />
                <asp:CommandField ShowDeleteButton="true" />
            </Columns>
        </asp:GridView>
        <div class="form-row"><label>Bags / Weight (Kg)</label><asp:TextBox ID="txtGridSummaryBags" runat="server" /> <asp:TextBox ID="txtGrossWeightKg" runat="server" /></div>
    </div>
    <div class="card" onchange="if (event.target.tagName == 'INPUT') calculateSale();">
        <div class="form-row"><label>Gross Amount</label><asp:TextBox ID="txtGrossAmount" runat="server" /></div>
        <div class="form-row"><label>Moisture % / Amount</label><asp:TextBox ID="txtMoisture" runat="server" /> <asp:TextBox ID="txtMoistureAmt" runat="server" /></div>
        <div class="form-row"><label>Dharmkata Amount</label><asp:TextBox ID="txtDharmkataAmt" runat="server" /></div>
        <div class="form-row"><label>Hamali Rate / Amount</label><asp:TextBox ID="txtHamaliRate" runat="server" /> <asp:TextBox ID="txtHamali" runat="server" /></div>
        <div class="form-row"><label>Brokerage / Amount</label><asp:TextBox ID="txtBrokerage" runat="server" /> <asp:TextBox ID="txtBrokerageAmt" runat="server" /></div>
        <div class="form-row"><label>Discount % / Amount</label><asp:TextBox ID="txtDiscountPer" runat="server" /> <asp:TextBox ID="txtDiscountAmt" runat="server" /></div>
        <div class="form-row"><label>Net Amount</label><asp:TextBox ID="txtNetAmount" runat="server" /></div>
        <div class="form-row"><label>Advance</label><asp:TextBox ID="txtAdvance" runat="server" /></div>
        <div class="form-row"><label>Final Amount</label><asp:TextBox ID="txtFinalAmount" runat="server" /></div>
        <div class="form-row"><label>Godown</label><asp:DropDownList ID="ddlGodown" runat="server" /></div>
        <div class="form-row"><label>Note</label><asp:TextBox ID="txtNote" runat="server" Width="400" /></div>
        <asp:Button ID="btnUpdate" runat="server" Text="Update Sale" OnClick="btnUpdate_Click" />
        <a href="SaleEntryList.aspx">Back to list</a>
    </div>
</asp:Content>
