<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PrintSaleSlip.aspx.cs" Inherits="RiceMillManagement.PrintSaleSlip" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Sale Slip</title>
    <link href="Site.css" rel="stylesheet" />
    <style>.slip td { padding: 2px 6px; } .slip .grid { width: 100%; margin: 8px 0; }</style>
</head>
<body>
    <form id="form1" runat="server">
        <div class="slip">
            <h2 style="text-align: center;">Sale Slip</h2>
            <table style="width: 100%;">
                <tr><td>Slip No: <asp:Label ID="lblSlipNo" runat="server" /></td><td>Date: <asp:Label ID="lblDate" runat="server" /></td></tr>
                <tr><td>Party: <asp:Label ID="lblParty" runat="server" /> (<asp:Label ID="lblType" runat="server" />)</td><td>Broker: <asp:Label ID="lblBroker" runat="server" /></td></tr>
                <tr><td>Vehicle: <asp:Label ID="lblVehicle" runat="server" /></td><td>RTS No: <asp:Label ID="lblRTS" runat="server" /></td></tr>
            </table>
            <asp:GridView ID="gvPrint" runat="server" AutoGenerateColumns="false" CssClass="grid">
                <Columns>
                    <asp:BoundField DataField="Product" HeaderText="Product" />
                    <asp:BoundField DataField="NoOfBags" HeaderText="Bags" />
                    <asp:BoundField DataField="WeightFormat" HeaderText="Weight (Qtl=Kg)" />
                    <asp:BoundField DataField="Rate" HeaderText="Rate" DataFormatString="{0:0.00}" />
                    <asp:BoundField DataField="TotalAmount" HeaderText="Amount" DataFormatString="{0:N2}" />
                </Columns>
            </asp:GridView>
            <table style="width: 100%;">
                <tr><td>Total Bags: <asp:Label ID="lblTotalBags" runat="server" /></td><td>Joot / Plastic: <asp:Label ID="lblJootBags" runat="server" /> / <asp:Label ID="lblPlasticBags" runat="server" /></td></tr>
                <tr><td>Gross Weight: <asp:Label ID="lblGrossWeight" runat="server" /></td><td>Bardana Status: <asp:Label ID="lblStatus" runat="server" /></td></tr>
                <tr><td>Bardana (Kg): <asp:Label ID="lblBardanaKg" runat="server" /></td><td>Dharmkata (Kg): <asp:Label ID="lblDharmkata" runat="server" /></td></tr>
                <tr><td>Total Deduction (Kg): <asp:Label ID="lblTotalDeduction" runat="server" /></td><td>Net Weight: <asp:Label ID="lblNetWeight" runat="server" /></td></tr>
                <tr><td>Rate: <asp:Label ID="lblRate" runat="server" /></td><td>Gross Amount: <asp:Label ID="lblGross" runat="server" /></td></tr>
                <tr><td>Moisture: <asp:Label ID="lblMoistureAmt" runat="server" /></td><td>Hamali: <asp:Label ID="lblHamali" runat="server" /></td></tr>
                <tr><td>Dharmkata: <asp:Label ID="lblDharmkataAmt" runat="server" /></td><td>Discount: <asp:Label ID="lblDiscount" runat="server" /></td></tr>
                <tr><td>Brokerage: <asp:Label ID="lblBrokerage" runat="server" /></td><td>Bags Bought: <asp:Label ID="lblBuyBagsAmt" runat="server" /></td></tr>
                <tr><td>Advance: <asp:Label ID="lblAdvance" runat="server" /></td><td><b>Final Amount: <asp:Label ID="lblFinalAmount" runat="server" /></b></td></tr>
                <tr><td colspan="2">Note: <asp:Label ID="lblNote" runat="server" /></td></tr>
            </table>
            <p class="noprint"><button type="button" onclick="window.print()">Print</button></p>
        </div>
    </form>
</body>
</html>
