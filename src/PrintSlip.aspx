<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PrintSlip.aspx.cs" Inherits="RiceMillManagement.PrintSlip" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Purchase Slip</title>
    <link href="Site.css" rel="stylesheet" />
    <style>.slip td { padding: 2px 8px; } .slip table.grid { width: 100%; margin: 8px 0; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <div class="slip">
            <h2 style="text-align: center;">Purchase Slip</h2>
            <table>
                <tr><td>Slip No</td><td><asp:Label ID="lblSlipNo" runat="server" /></td><td>Date</td><td><asp:Label ID="lblDate" runat="server" /></td></tr>
                <tr><td>Party</td><td><asp:Label ID="lblParty" runat="server" Font-Bold="true" /></td><td>Type</td><td><asp:Label ID="lblType" runat="server" /></td></tr>
                <tr><td>Broker</td><td><asp:Label ID="lblBroker" runat="server" /></td><td>Vehicle / RTS</td><td><asp:Label ID="lblVehicle" runat="server" /> / <asp:Label ID="lblRTS" runat="server" /></td></tr>
            </table>
            <asp:GridView ID="gvPrint" runat="server" AutoGenerateColumns="false" CssClass="grid">
                <Columns>
                    <asp:BoundField DataField="Product" HeaderText="Product" />
                    <asp:BoundField DataField="NoOfBags" HeaderText="Bags" />
                    <asp:BoundField DataField="WeightFormat" HeaderText="Weight (Qtl=Kg)" />
                    <asp:BoundField DataField="Rate" HeaderText="Rate" DataFormatString="{0:0.00}" />
                    <asp:BoundField DataField="TotalAmount" HeaderText="Amount" DataFormatString="{0:N0}" />
                </Columns>
            </asp:GridView>
            <table>
                <tr><td>Total Bags</td><td><asp:Label ID="lblTotalBags" runat="server" /></td><td>Gross Weight</td><td><asp:Label ID="lblGrossWeight" runat="server" /></td></tr>
                <tr><td>Bardana (kg)</td><td><asp:Label ID="lblBardanaKg" runat="server" /></td><td>Dharmkata (kg)</td><td><asp:Label ID="lblDharmkata" runat="server" /></td></tr>
                <tr><td>Total Deduction (kg)</td><td><asp:Label ID="lblTotalDeduction" runat="server" /></td><td>Net Weight</td><td><asp:Label ID="lblNetWeight" runat="server" Font-Bold="true" /></td></tr>
                <tr><td>Joot / Plastic Bags</td><td><asp:Label ID="lblJootBags" runat="server" /> / <asp:Label ID="lblPlasticBags" runat="server" /></td><td>Bardana Status</td><td><asp:Label ID="lblBardanaStatus" runat="server" /></td></tr>
                <tr><td>Gross Amount</td><td><asp:Label ID="lblGross" runat="server" /></td><td>Net Amount</td><td><asp:Label ID="lblNetAmount" runat="server" /></td></tr>
                <tr><td>Hamali (-)</td><td><asp:Label ID="lblHamali" runat="server" /></td><td>Dharmkata Amount (-)</td><td><asp:Label ID="lblDharmkataAmt" runat="server" /></td></tr>
                <tr><td>Moisture (-)</td><td><asp:Label ID="lblMoistureAmt" runat="server" /></td><td>Discount (-)</td><td><asp:Label ID="lblDiscount" runat="server" /></td></tr>
                <tr><td>Advance (-)</td><td><asp:Label ID="lblAdvance" runat="server" /></td><td>Brokerage (+)</td><td><asp:Label ID="lblBrokerage" runat="server" /></td></tr>
                <tr><td>Buy Bags (+)</td><td><asp:Label ID="lblBuyBagsAmt" runat="server" /></td><td><b>Final Amount</b></td><td><b><asp:Label ID="lblFinalAmount" runat="server" /></b></td></tr>
                <tr><td>Note</td><td colspan="3"><asp:Label ID="lblNote" runat="server" /></td></tr>
            </table>
            <p class="noprint"><button type="button" onclick="window.print()">Print</button> <a href="PurchEntryList.aspx">Purchase List</a></p>
        </div>
    </form>
</body>
</html>
