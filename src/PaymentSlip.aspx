<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="PaymentSlip.aspx.cs" Inherits="RiceMillManagement.PaymentSlip" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Payment Voucher</title>
    <link href="Site.css" rel="stylesheet" />
</head>
<body>
    <div class="slip">
        <h2 style="text-align: center;">Payment Voucher</h2>
        <p style="text-align: center;"><b><asp:Label ID="lblCopyType" runat="server" /></b></p>
        <table class="grid" style="width: 100%;">
            <tr><th>Voucher No</th><td><asp:Label ID="lblVoucherNo" runat="server" /></td><th>Date</th><td><asp:Label ID="lblDate" runat="server" /></td></tr>
            <tr><th>Party</th><td colspan="3"><asp:Label ID="lblParty" runat="server" /></td></tr>
            <tr><th>Amount</th><td><asp:Label ID="lblAmount" runat="server" /></td><th>Mode</th><td><asp:Label ID="lblMode" runat="server" /></td></tr>
            <tr><th>Remarks</th><td colspan="3"><asp:Label ID="lblRemarks" runat="server" /></td></tr>
        </table>
        <p>Printed by: <asp:Label ID="lblPrintedBy" runat="server" /></p>
        <button type="button" class="noprint" onclick="window.print()">Print</button>
    </div>
</body>
</html>
