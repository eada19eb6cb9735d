/*
 * Seeds parties, purchase and sale entries, party transactions and broker, product and variety
 * rows with direct SQL, dated relative to today, then opens the ledger, outstanding, bardana,
 * broker and daybook pages through a logged-in web session and checks the figures they show. Each
 * test makes its own uniquely named parties, so rows left by other tests stay out of its sums. The
 * helpers hand back the new row's id from RETURNING, which later assertions, filters and row
 * commands use.
 */
namespace RiceMillManagement.Tests;

public class LedgerTests
{
    /// <summary>
    /// Converts the scalar the statement returns, here the RETURNING id, to int.
    /// </summary>
    static int Id(string sql, params (string, object)[] a) => Convert.ToInt32(WebForm.Sql(sql, a));
    static int Party(string name) => Id("INSERT INTO PartyMaster (PartyName, PartyType) VALUES (@n, 'BOTH') RETURNING PartyId", ("n", name));
    /// <summary>
    /// The text the tests type into the pages' date boxes.
    /// </summary>
    static string Day(int daysAgo) => DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");

    /// <summary>A PurchaseEntry or SaleEntry row.</summary>
    static int Entry(string table, int party, int daysAgo, decimal amount, int broker = 0, decimal brokerage = 0, string bardana = "", int joot = 0, int plastic = 0) =>
        Id($"INSERT INTO {table} (EntryDate, PartyId, FinalAmount, BrokerId, BrokerageAmount, BardanaStatus, JootBags, PlasticBags) VALUES (@d, @p, @a, @b, @ba, @s, @j, @pl) RETURNING EntryId",
            ("d", DateTime.Today.AddDays(-daysAgo)), ("p", party), ("a", amount), ("b", broker), ("ba", brokerage), ("s", bardana), ("j", joot), ("pl", plastic));

    /// <summary>
    /// The tests pass RECEIVE or PAY as the type, always with a positive amount.
    /// </summary>
    static int Txn(int party, int daysAgo, string type, decimal amount) =>
        Id("INSERT INTO PartyTransaction (TransactionDate, PartyId, TransactionType, Amount) VALUES (@d, @p, @t, @a) RETURNING TransactionId",
            ("d", DateTime.Today.AddDays(-daysAgo)), ("p", party), ("t", type), ("a", amount));

    /// <summary>
    /// Opens the party's ledger and searches from the given number of days back up to today;
    /// entries older than the From date are the ones folded into the opening balance.
    /// </summary>
    static async Task<WebForm> Ledger(int party, int fromDaysAgo)
    {
        var web = await WebForm.LoggedIn();
        await web.Get($"PartyLedger.aspx?PartyId={party}");
        return await web.Post(new() { ["txtFrom"] = Day(fromDaysAgo), ["txtTo"] = Day(0) }, submit: "btnSearch");
    }

    [Fact]
    public async Task PartyLedgerRunsBalanceAndFoldsEarlierEntriesIntoOpening()
    {
        int party = Party(WebForm.Unique("Ledger"));
        Entry("PurchaseEntry", party, 10, 1000);
        Entry("SaleEntry", party, 3, 400);
        Txn(party, 2, "RECEIVE", 300);
        Txn(party, 1, "PAY", 1000);

        // The window starts 5 days back, so only the purchase 10 days ago lies before it and forms
        // the 1,000.00 Cr opening; the 400 sale takes it to 600.00 Cr, the 300 receipt to 900.00
        // Cr and the 1,000 payment to 100.00 Dr.
        var web = await Ledger(party, 5);
        var rows = web.GridRows("gvLedger");
        Assert.Equal(4, rows.Count);
        Assert.Contains("Opening Balance", rows[0].TextContent);
        Assert.Contains("1,000.00 Cr", rows[0].TextContent);
        // The opening row carries no command inputs, unlike the entry rows.
        Assert.Empty(rows[0].QuerySelectorAll("input"));
        Assert.Contains("- 400.00", rows[1].TextContent);
        Assert.Contains("600.00 Cr", rows[1].TextContent);
        Assert.Contains("+ 300.00", rows[2].TextContent);
        Assert.Contains("900.00 Cr", rows[2].TextContent);
        Assert.Contains("Payment Pay", rows[3].TextContent);
        Assert.Contains("100.00 Dr", rows[3].TextContent);
        // Three transactions fall inside the window; the opening row is not counted.
        Assert.Equal("3", web.Text("lblTotalTxn"));
        Assert.Equal("100.00 Dr", web.Text("lblFilterBalance"));
        // Nothing is dated after today, so the filtered and overall balances agree.
        Assert.Equal("100.00 Dr", web.Text("lblOverallBalance"));

        // Clearing the From date must raise the validation alert instead of searching.
        await web.Post(new() { ["txtFrom"] = "" }, submit: "btnSearch");
        Assert.Contains("Please enter valid From and To dates", web.Alerts);
    }

    [Fact]
    public async Task PartyLedgerHidesShowsPrintsAndDeletesEntries()
    {
        int party = Party(WebForm.Unique("LedgerCmd"));
        int purchase = Entry("PurchaseEntry", party, 2, 1000);
        int sale = Entry("SaleEntry", party, 1, 400);
        var web = await Ledger(party, 5);
        // The 1,000 purchase less the 400 sale.
        Assert.Equal("600.00 Cr", web.Text("lblFilterBalance"));

        await web.RowCommand("gvLedger", "Sale", "HideLedger");
        // Hiding the sale drops it from the filtered balance only; the overall balance still
        // counts it.
        Assert.Equal("1,000.00 Cr", web.Text("lblFilterBalance"));
        Assert.Equal("600.00 Cr", web.Text("lblOverallBalance"));
        Assert.DoesNotContain(web.GridRows("gvLedger"), r => r.TextContent.Contains("Sale"));

        // Shows hidden rows so the sale's row, and its ShowLedger command, are back in the grid.
        await web.Post(new() { ["chkShowHidden"] = "on" }, target: "chkShowHidden");
        await web.RowCommand("gvLedger", "Sale", "ShowLedger");
        Assert.Equal("600.00 Cr", web.Text("lblFilterBalance"));

        await web.RowCommand("gvLedger", "Purchase", "PrintLedger");
        Assert.Contains($"PrintSlip.aspx?id={purchase}", web.Opened);

        // Deleting removes the SaleEntry row itself, so the overall balance falls back to the
        // purchase alone.
        await web.RowCommand("gvLedger", "Sale", "DeleteLedger");
        Assert.Contains("Record Permanent Deleted via Hotkey (Ctrl+D)!", web.Alerts);
        Assert.Equal(0L, WebForm.Sql("SELECT COUNT(*) FROM SaleEntry WHERE EntryId = @id", ("id", sale)));
        Assert.Equal("1,000.00 Cr", web.Text("lblOverallBalance"));
    }

    [Fact]
    public async Task OutstandingSplitsLenaDenaTotalsAndExportsExcel()
    {
        string tag = WebForm.Unique("Outst");
        int owed = Party(tag + " A");
        Entry("PurchaseEntry", owed, 3, 500);
        Txn(owed, 2, "RECEIVE", 250);
        Entry("SaleEntry", Party(tag + " B"), 1, 300);

        var web = await WebForm.LoggedIn();
        await web.Get("PartyOutstanding.aspx");
        await web.Post(new() { ["txtSearch"] = tag }, submit: "btnSearch");
        var rows = web.GridRows("gvOutstanding");
        // Party A's 500 purchase and 250 receipt both land in Lena as 750.00, party B's 300 sale
        // in Dena, and the third row holds the grand totals.
        Assert.Equal(3, rows.Count);
        Assert.Equal(new[] { tag + " A", "750.00", "0.00" }, rows[0].QuerySelectorAll("td").Select(c => c.TextContent.Trim()));
        Assert.Equal(new[] { tag + " B", "0.00", "300.00" }, rows[1].QuerySelectorAll("td").Select(c => c.TextContent.Trim()));
        Assert.Equal(new[] { "GRAND TOTAL", "750.00", "300.00" }, rows[2].QuerySelectorAll("td").Select(c => c.TextContent.Trim()));
        // Each party row links to that party's ledger.
        Assert.Contains($"PartyLedger.aspx?PartyId={owed}", rows[0].GetAttribute("onclick"));
        Assert.Equal("2", web.Text("lblPartyCount"));
        Assert.Equal(750m, decimal.Parse(web.Text("lblTotalLena")));
        Assert.Equal(300m, decimal.Parse(web.Text("lblTotalDena")));

        await web.Post(new() { ["txtFromDate"] = Day(2), ["txtToDate"] = Day(0) }, submit: "btnSearch"); // the purchase 3 days ago falls outside
        // Only the 250 receipt remains in party A's Lena.
        Assert.Equal(new[] { tag + " A", "250.00", "0.00" }, web.GridRows("gvOutstanding")[0].QuerySelectorAll("td").Select(c => c.TextContent.Trim()));

        await web.Post(submit: "btnExcel");
        // The export returns the grid as an HTML table without the page's form.
        Assert.Contains("<table", web.Html);
        Assert.Contains(tag + " B", web.Html);
        Assert.DoesNotContain("<form", web.Html);
    }

    [Fact]
    public async Task BardanaLedgerCountsDepositInSaleOutAndFiltersByType()
    {
        int party = Party(WebForm.Unique("Bardana"));
        Entry("PurchaseEntry", party, 2, 0, bardana: "DEPOSIT", joot: 10, plastic: 5);
        Entry("SaleEntry", party, 1, 0, bardana: "SALE", joot: 3, plastic: 1);

        var web = await WebForm.LoggedIn();
        await web.Get("PartyBardanaLedger.aspx");
        await web.Post(new() { ["ddlParty"] = party.ToString() }, target: "ddlParty");
        // In is the deposit's 10 joot + 5 plastic = 15, Out the sale's 3 + 1 = 4; joot 10 - 3 = 7,
        // plastic 5 - 1 = 4, overall 15 - 4 = 11.
        Assert.Equal(2, web.GridRows("gvLedger").Count);
        Assert.Equal(new[] { "15", "4", "7", "4", "11" }, new[] { "txtIn", "txtOut", "txtJootBalance", "txtPlasticBalance", "txtBalance" }.Select(web.Text));

        // Each type filter narrows In, Out and Balance to that bag kind alone.
        await web.Post(new() { ["ddlType"] = "Joot" }, target: "ddlType");
        Assert.Equal(new[] { "10", "3", "7" }, new[] { "txtIn", "txtOut", "txtBalance" }.Select(web.Text));
        await web.Post(new() { ["ddlType"] = "Plastic" }, target: "ddlType");
        Assert.Equal(new[] { "5", "1", "4" }, new[] { "txtIn", "txtOut", "txtBalance" }.Select(web.Text));
    }

    [Fact]
    public async Task BrokerLedgerAddsPurchaseBrokerageAndSubtractsSale()
    {
        string name = WebForm.Unique("Broker");
        int broker = Id("INSERT INTO BrokerMaster (BrokerName) VALUES (@n) RETURNING BrokerId", ("n", name));
        int party = Party(WebForm.Unique("BrokerParty"));
        Entry("PurchaseEntry", party, 2, 0, broker, 120);
        Entry("SaleEntry", party, 1, 0, broker, 50);

        var web = await WebForm.LoggedIn();
        await web.Get("BrokerLedger.aspx");
        await web.Post(new() { ["ddlBroker"] = web.OptionValue("ddlBroker", name) }, target: "ddlBroker");
        Assert.Equal(2, web.GridRows("gvLedger").Count);
        // The purchase brokerage of 120 adds, the sale brokerage of 50 subtracts, leaving 70.
        Assert.Equal(new[] { "120.00", "50.00", "70.00" }, new[] { "txtPlus", "txtMinus", "txtBalance" }.Select(web.Text));
    }

    [Fact]
    public async Task DaybookSumsTheDayAndNarrowsByParty()
    {
        // A fresh product and variety, so the variety filter later matches only this test's detail
        // lines.
        int product = Id("INSERT INTO ProductMaster (ProductName) VALUES (@n) RETURNING ProductId", ("n", WebForm.Unique("Paddy")));
        string variety = WebForm.Unique("Sona");
        int varietyId = Id("INSERT INTO VarietyMaster (ProductId, VarietyName) VALUES (@p, @n) RETURNING VarietyId", ("p", product), ("n", variety));
        int party = Party(WebForm.Unique("Day"));
        foreach (var (entry, rate, amount) in new[] { ("Purchase", 2000m, 4000m), ("Sale", 2600m, 5200m) })
        {
            int id = Entry(entry + "Entry", party, 0, amount);
            for (int line = 0; line < 2; line++) // the entry's amount counts once, not once a detail line
                WebForm.Sql($"INSERT INTO {entry}Details (EntryId, ProductId, VarietyId, NoOfBags, Weight, Rate) VALUES (@e, @p, @v, 4, 2, @r)",
                    ("e", id), ("p", product), ("v", varietyId), ("r", rate));
        }
        Txn(party, 0, "RECEIVE", 500);
        Txn(party, 0, "PAY", 200);
        string other = WebForm.Unique("DayOther");
        // A second party's receipt today appears in the unfiltered daybook; the party filter below
        // leaves it out of the six rows.
        Txn(Party(other), 0, "RECEIVE", 1);

        var web = await WebForm.LoggedIn();
        await web.Get("Daybook.aspx");
        Assert.Contains(web.GridRows("gvDayBook"), r => r.TextContent.Contains(other));

        await web.Post(new() { ["ddlParty"] = party.ToString() }, submit: "btnSearch");
        Assert.Equal(6, web.GridRows("gvDayBook").Count);
        // Receipt 5,700 is the 5,200 sale plus the 500 receipt, payment 4,200 the 4,000 purchase
        // plus the 200 payment, balance 5,700 - 4,200 = 1,500; the averages equal the detail rates
        // 2,000 and 2,600, margin 600.
        Assert.Equal(new[] { "5,700.00", "4,200.00", "1,500.00", "2,000.00", "2,600.00", "600.00" },
            new[] { "lblReceipt", "lblPayment", "lblBalance", "lblPurchaseAvg", "lblSaleAvg", "lblMargin" }.Select(web.Text));

        // Choosing the product reloads the variety list, which must then hold the new variety.
        await web.Post(new() { ["ddlProduct"] = product.ToString() }, target: "ddlProduct");
        Assert.Contains(variety, web.Options("ddlVariety"));
        await web.Post(new() { ["ddlVariety"] = varietyId.ToString() }, submit: "btnSearch");
        // Four rows, as many as the detail lines carrying this variety; the purchase average stays
        // 2,000.
        Assert.Equal(4, web.GridRows("gvDayBook").Count);
        Assert.Equal("2,000.00", web.Text("lblPurchaseAvg"));

        // An empty From date must raise the validation alert.
        await web.Post(new() { ["txtFromDate"] = "" }, submit: "btnSearch");
        Assert.Contains("Please enter valid From and To dates", web.Alerts);
    }
}
