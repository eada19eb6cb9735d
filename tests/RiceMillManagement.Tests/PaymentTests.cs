/*
 * Checks the pay and receive payment pages. They share form fields, the gvPayment grid and the
 * PaymentSlip.aspx print page. Each test makes a party through PartyMaster.aspx and saves a
 * payment with a unique remark. It then finds that payment in PartyTransaction by the remark, so
 * the remark links the web form to the database row. Edits come either from the grid's Edit
 * command or from an editid query string, and the tests check that each edit updates the same
 * TransactionId instead of adding a row.
 */
namespace RiceMillManagement.Tests;

public class PaymentTests
{
    /// <summary>A new party through PartyMaster.aspx; returns its name.</summary>
    static async Task<string> NewParty(WebForm web)
    {
        string name = WebForm.Unique("Pay Party");
        await web.Get("PartyMaster.aspx");
        // Only the name is posted, and that is enough for the party to appear in the payment
        // pages' ddlParty list.
        await web.Post(new() { ["txtPartyName"] = name }, submit: "btnSave");
        return name;
    }

    /// <summary>Saves a payment on PaymentPay.aspx or PaymentReceive.aspx; returns its TransactionId.</summary>
    static async Task<int> Save(WebForm web, string page, string party, string remarks, string amount = "1500")
    {
        await web.Get(page);
        // Every payment is saved with mode UPI. The amount goes as text, so "1234.5" tests a
        // fractional value.
        await web.Post(new() { ["ddlParty"] = web.OptionValue("ddlParty", party), ["txtAmount"] = amount, ["ddlMode"] = "UPI", ["txtRemarks"] = remarks }, submit: "btnSave");
        // Finds the row by its remark, which relies on each call passing a unique remark.
        return Convert.ToInt32(WebForm.Sql("SELECT TransactionId FROM PartyTransaction WHERE Remarks = @r", ("r", remarks)));
    }

    /// <summary>
    /// COUNT(*) comes back boxed, and the cast unboxes it as a long.
    /// </summary>
    static long Count(string remarks) => (long)WebForm.Sql("SELECT COUNT(*) FROM PartyTransaction WHERE Remarks = @r", ("r", remarks));

    [Fact]
    public async Task PaidPaymentIsSavedListedEditedAndDeleted()
    {
        var web = await WebForm.LoggedIn();
        string party = await NewParty(web), remarks = WebForm.Unique("paid");
        int id = await Save(web, "PaymentPay.aspx", party, remarks);
        // Saving lists the new payment's slip URL, with its id, in web.Opened.
        Assert.Contains($"PaymentSlip.aspx?id={id}", web.Opened);
        var row = Assert.Single(web.GridRows("gvPayment"), r => r.TextContent.Contains(remarks)).TextContent;
        Assert.Contains(party, row);
        // The grid shows amounts with thousands grouping and two decimals, so 1500 appears as
        // 1,500.00.
        Assert.Contains("1,500.00", row);
        Assert.Contains("UPI", row);

        await web.RowCommand("gvPayment", remarks, "Edit");
        // While a row is being edited, hfEditId holds its TransactionId.
        Assert.Equal(id.ToString(), web.Text("hfEditId"));
        Assert.Equal(1500m, decimal.Parse(web.Text("txtAmount")));
        await web.Post(new() { ["txtAmount"] = "2000" }, submit: "btnSave");
        // After the save the form leaves edit mode, and hfEditId is back to 0.
        Assert.Equal("0", web.Text("hfEditId"));
        Assert.Contains("2,000.00", web.GridRows("gvPayment").Single(r => r.TextContent.Contains(remarks)).TextContent);
        // Still one row with this remark, so the edit updated the payment rather than adding one.
        Assert.Equal(1, Count(remarks));
        await web.Get($"PaymentSlip.aspx?id={id}");
        // A slip for an edited payment is labelled MODIFIED SLIP and shows the new amount.
        Assert.Equal("MODIFIED SLIP", web.Text("lblCopyType"));
        Assert.Equal("2,000.00", web.Text("lblAmount"));

        // Returns to the pay page, because the session is still on the slip.
        await web.Get("PaymentPay.aspx");
        await web.RowCommand("gvPayment", remarks, "Delete");
        Assert.Contains("Deleted Successfully", web.Alerts);
        Assert.DoesNotContain(web.GridRows("gvPayment"), r => r.TextContent.Contains(remarks));
        Assert.Equal(0, Count(remarks));
    }

    [Fact]
    public async Task ReceivedPaymentIsSavedEditedAndDeleted()
    {
        var web = await WebForm.LoggedIn();
        string party = await NewParty(web), remarks = WebForm.Unique("received");
        int id = await Save(web, "PaymentReceive.aspx", party, remarks, "700");
        Assert.Contains("Saved Successfully", web.Alerts);
        // A payment saved on the receive page is stored with TransactionType RECEIVE.
        Assert.Equal("RECEIVE", WebForm.Sql("SELECT TransactionType FROM PartyTransaction WHERE TransactionId = @i", ("i", id)));
        Assert.Contains("700.00", web.GridRows("gvPayment").Single(r => r.TextContent.Contains(remarks)).TextContent);

        await web.RowCommand("gvPayment", remarks, "Edit");
        Assert.Equal(700m, decimal.Parse(web.Text("txtAmount")));
        await web.Post(new() { ["txtAmount"] = "900" }, submit: "btnSave");
        Assert.Contains("900.00", web.GridRows("gvPayment").Single(r => r.TextContent.Contains(remarks)).TextContent);
        Assert.Equal(1, Count(remarks));

        await web.RowCommand("gvPayment", remarks, "Delete");
        Assert.Contains("Deleted Successfully", web.Alerts);
        Assert.Equal(0, Count(remarks));
    }

    [Fact]
    public async Task SlipSaysOriginalOnFirstPrintAndDuplicateOnTheNext()
    {
        var web = await WebForm.LoggedIn();
        string party = await NewParty(web), remarks = WebForm.Unique("slip");
        int id = await Save(web, "PaymentPay.aspx", party, remarks);
        // A fresh WebForm has no login, so the slip request ends on Login.aspx.
        var visitor = await new WebForm().Get($"PaymentSlip.aspx?id={id}");
        Assert.EndsWith("Login.aspx", visitor.Url);
        // A second logged-in session fetches the slip, and its Printed by label reads admin.
        var slip = await WebForm.LoggedIn();
        await slip.Get($"PaymentSlip.aspx?id={id}");
        // The first fetch reads ORIGINAL, even though the save already listed the slip in
        // web.Opened.
        Assert.Equal("ORIGINAL", slip.Text("lblCopyType"));
        Assert.Equal(id.ToString(), slip.Text("lblVoucherNo"));
        Assert.Equal(party, slip.Text("lblParty"));
        Assert.Equal("1,500.00", slip.Text("lblAmount"));
        Assert.Equal("UPI", slip.Text("lblMode"));
        Assert.Equal(remarks, slip.Text("lblRemarks"));
        Assert.Equal("admin", slip.Text("lblPrintedBy"));

        // Print on the grid row lists the slip again, and the next fetch reads DUPLICATE.
        await web.RowCommand("gvPayment", remarks, "Print");
        Assert.Contains($"PaymentSlip.aspx?id={id}", web.Opened);
        await slip.Get($"PaymentSlip.aspx?id={id}");
        Assert.Equal("DUPLICATE", slip.Text("lblCopyType"));
    }

    [Fact]
    public async Task EditIdFromTheLedgerOpensTheTransactionForEditing()
    {
        var web = await WebForm.LoggedIn();
        string party = await NewParty(web);
        foreach (var page in new[] { "PaymentPay.aspx", "PaymentReceive.aspx" })
        {
            string remarks = WebForm.Unique("editid");
            int id = await Save(web, page, party, remarks, "1234.5");
            // The editid query string loads that transaction's amount, party and remarks into the
            // form.
            await web.Get($"{page}?editid={id}");
            Assert.Equal(1234.5m, decimal.Parse(web.Text("txtAmount")));
            Assert.Equal(web.OptionValue("ddlParty", party), web.Text("ddlParty"));
            Assert.Equal(remarks, web.Text("txtRemarks"));
            await web.Post(new() { ["txtAmount"] = "99" }, submit: "btnSave");
            // Convert.ToDecimal reads the stored amount whatever numeric type the query returns.
            // The update must hit the same id.
            Assert.Equal(99m, Convert.ToDecimal(WebForm.Sql("SELECT Amount FROM PartyTransaction WHERE TransactionId = @i", ("i", id))));
            Assert.Equal(1, Count(remarks));
        }
    }
}
