/*
 * Checks godown stock. Purchases and sales change StockMaster, and deleting them reverses the
 * change. Editing a purchase leaves a single stock row, and StockShift.aspx moves stock between
 * godowns. Fresh creates master rows straight through SQL, and Save pushes a one-row purchase or
 * sale through its entry page. StockOf reads the totals the Stock page shows for a search term,
 * which can be a product or a godown name.
 */
namespace RiceMillManagement.Tests;

public class StockTests
{
    static (int Id, string Name) Fresh(string table, string prefix)
    {
        string name = WebForm.Unique(prefix);
        // The table prefix is spliced into the SQL. This only works for masters whose table, name
        // column and id column follow the {table}Master, {table}Name and {table}Id pattern.
        // RETURNING yields the new id.
        int id = Convert.ToInt32(WebForm.Sql($"INSERT INTO {table}Master ({table}Name) VALUES (@n) RETURNING {table}Id", ("n", name)));
        return (id, name);
    }

    /// <summary>Bags and quintals that the Stock page totals for a search.</summary>
    static async Task<(string Bags, string Qtl)> StockOf(WebForm web, string search)
    {
        await web.Get("Stock.aspx");
        // The search runs as a postback targeted at txtSearch, not through a button.
        await web.Post(new() { ["txtSearch"] = search }, target: "txtSearch");
        return (web.Text("lblTotalItems"), web.Text("lblTotalQty"));
    }

    static async Task<int> Save(WebForm web, string page, int party, int product, int godown, int bags, int kg)
    {
        await web.Get(page);
        // Adds one product row at rate 2000, using raw ids as option values.
        await web.Post(new() { ["ddlProduct"] = $"{product}", ["txtGridBags"] = $"{bags}", ["txtGridWeight"] = $"{kg}", ["txtGridRate"] = "2000" }, submit: "btnAddProduct");
        // The Kanta bags equal the row's bags, so the bag check passes. The gross weight is 100 kg
        // over the row's weight.
        await web.Post(new() { ["ddlParty"] = $"{party}", ["ddlGodown"] = $"{godown}", ["txtTotalBags"] = $"{bags}", ["txtTruckGrossWeight"] = $"{kg + 100}", ["txtJootBags"] = "0", ["txtPlasticBags"] = "0" }, submit: "btnSaveEntry");
        string slip = Assert.Single(web.Opened);
        // The id is the text after the first '=' in the single listed slip URL.
        return int.Parse(slip[(slip.IndexOf('=') + 1)..]);
    }

    [Fact]
    public async Task PurchaseAndSaleMoveGodownStockAndDeletesPutItBack()
    {
        var (product, pname) = Fresh("Product", "rice");
        var (godown, _) = Fresh("Godown", "gd");
        var (party, partyName) = Fresh("Party", "party");
        var web = await WebForm.LoggedIn();

        await Save(web, "PurchaseEntry.aspx", party, product, godown, 10, 1250);
        // 10 bags and 1250 kg show as 10 bags and 12.50 quintals.
        Assert.Equal(("10", "12.50"), await StockOf(web, pname));

        await Save(web, "SaleEntry.aspx", party, product, godown, 4, 500);
        // The sale takes out 4 bags and 5.00 quintals, leaving 6 and 7.50.
        Assert.Equal(("6", "7.50"), await StockOf(web, pname));

        await web.Get("SaleEntryList.aspx");
        // Both lists find the entry by party name. Deleting the sale puts its 4 bags back.
        await web.RowCommand("gvList", partyName, "Delete");
        Assert.Equal(("10", "12.50"), await StockOf(web, pname));

        await web.Get("PurchEntryList.aspx");
        await web.RowCommand("gvList", partyName, "Delete");
        // Deleting the purchase brings the totals down to zero.
        Assert.Equal(("0", "0.00"), await StockOf(web, pname));
    }

    [Fact]
    public async Task EditingPurchaseLeavesOneStockRowWithNewFigures()
    {
        var (product, pname) = Fresh("Product", "rice");
        var (godown, _) = Fresh("Godown", "gd");
        var (party, _) = Fresh("Party", "party");
        var web = await WebForm.LoggedIn();
        int id = await Save(web, "PurchaseEntry.aspx", party, product, godown, 10, 1250);

        await web.Get($"PurchaseEntryEdit.aspx?id={id}");
        await web.RowCommand("gvProducts", pname, "Delete");
        await web.Post(new() { ["ddlProduct"] = $"{product}" }, target: "ddlProduct");
        // Variety 0 and 3=50, that is 3.50 quintals, replace the 10-bag row.
        await web.Post(new() { ["ddlVariety"] = "0", ["txtGridBags"] = "7", ["txtGridWeight"] = "3=50", ["txtGridRate"] = "2000" }, submit: "btnAddProduct");
        await web.Post(new() { ["txtTotalBags"] = "7" }, submit: "btnUpdate");

        Assert.EndsWith("PurchEntryList.aspx", web.Url);
        // The edit must leave exactly one stock row for this product and godown.
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM StockMaster WHERE ProductId=@p AND GodownId=@g", ("p", product), ("g", godown)));
        Assert.Equal(("7", "3.50"), await StockOf(web, pname));
    }

    static async Task<WebForm> ShiftPage(int product, int from)
    {
        var web = await WebForm.LoggedIn();
        await web.Get("StockShift.aspx");
        // Product and source godown are chosen by separate postbacks, in this order, before the
        // available figures are read.
        await web.Post(new() { ["ddlProduct"] = $"{product}" }, target: "ddlProduct");
        await web.Post(new() { ["ddlFrom"] = $"{from}" }, target: "ddlFrom");
        return web;
    }

    static (int, string, int, string, int, string) StockedInFirstGodown()
    {
        var (product, pname) = Fresh("Product", "rice");
        var (g1, n1) = Fresh("Godown", "gd");
        var (g2, n2) = Fresh("Godown", "gd");
        // Seeds stock only in g1, with no variety: 10 bags and weight 20.
        WebForm.Sql("INSERT INTO StockMaster (ProductId, VarietyId, GodownId, TotalBags, TotalWeight, MinStockLimit) VALUES (@p, NULL, @g, 10, 20, 0)", ("p", product), ("g", g1));
        return (product, pname, g1, n1, g2, n2);
    }

    [Fact]
    public async Task ShiftMovesStockToOtherGodownAndListsIt()
    {
        var (product, pname, g1, n1, g2, n2) = StockedInFirstGodown();
        var web = await ShiftPage(product, g1);
        Assert.Equal("10", web.Text("txtAvailableBags"));
        Assert.Equal("20.00", web.Text("txtAvailableWeight"));

        string remark = WebForm.Unique("shift");
        await web.Post(new() { ["ddlTo"] = $"{g2}", ["txtShiftBags"] = "4", ["txtShiftWeight"] = "8.5", ["txtRemarks"] = remark }, submit: "btnShift");
        Assert.Contains(web.Alerts, a => a.StartsWith("Stock Shifted Successfully"));
        var row = web.GridRows("gvShift").Single(r => r.TextContent.Contains(remark)).TextContent;
        Assert.All(new[] { pname, n1, n2, "4", "8.5" }, s => Assert.Contains(s, row));

        // Searched by godown name, g1 falls to 10 - 4 = 6 bags and 20 - 8.5 = 11.50, and g2 holds
        // 4 and 8.50.
        Assert.Equal(("6", "11.50"), await StockOf(web, n1));
        Assert.Equal(("4", "8.50"), await StockOf(web, n2));
    }

    [Fact]
    public async Task ShiftRefusesSameGodownNonPositiveAndMoreThanHeld()
    {
        var (product, _, g1, _, g2, _) = StockedInFirstGodown();
        var web = await ShiftPage(product, g1);
        // The cases are: the same godown, zero bags, a negative weight, 11 bags against 10 held,
        // and 20.5 against 20 held.
        var cases = new (string To, string Bags, string Weight, string Message)[]
        {
            ($"{g1}", "1", "1", "Error: Source and Destination Godowns cannot be identical boss!"),
            ($"{g2}", "0", "1", "Please allocate positive Shift Bags and Weight quantities boss!"),
            ($"{g2}", "1", "-2", "Please allocate positive Shift Bags and Weight quantities boss!"),
            ($"{g2}", "11", "1", "Error: Insufficient stock balance available in source warehouse boss!"),
            ($"{g2}", "1", "20.5", "Error: Insufficient stock balance available in source warehouse boss!"),
        };
        foreach (var c in cases)
        {
            // Every field is posted for each case, so each case stands on its own.
            await web.Post(new() { ["ddlProduct"] = $"{product}", ["ddlFrom"] = $"{g1}", ["ddlTo"] = c.To, ["txtShiftBags"] = c.Bags, ["txtShiftWeight"] = c.Weight }, submit: "btnShift");
            // Each refusal must raise exactly one alert with its message.
            Assert.Equal(new[] { c.Message }, web.Alerts);
        }
        // No shift is recorded, and g1 still holds its 10 bags.
        Assert.Equal(0L, WebForm.Sql("SELECT COUNT(*) FROM StockShift WHERE ProductId=@p", ("p", product)));
        Assert.Equal(10, WebForm.Sql("SELECT TotalBags FROM StockMaster WHERE GodownId=@g", ("g", g1)));
    }
}
