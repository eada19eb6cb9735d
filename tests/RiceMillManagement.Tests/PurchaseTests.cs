/*
 * Exercises purchase truck entries: saving one on PurchaseEntry.aspx, its printed slip, the bag
 * checks, the list's search and date filters, editing and deleting. TwoProductTruck builds every
 * master record through the pages and fills a purchase form with two product rows whose bags add
 * up to the truck's 100. SavedTruck saves that form and returns the slip id, and each test starts
 * from one of the two. The pages show weights as quintals written with an equals sign, so the 5000
 * kg truck reads 50=00.
 */
namespace RiceMillManagement.Tests;

public class PurchaseTests
{
    /// <summary>A farmer, two products and a godown made through the master pages, and a purchase form
    /// holding a 100-bag, 5000 kg truck with 60 bags of p1 (3000 kg at 2000) and 40 of p2 (1900 kg at 1800).</summary>
    static async Task<(WebForm web, string party, string p2)> TwoProductTruck()
    {
        var web = await WebForm.LoggedIn();
        string party = WebForm.Unique("Farmer"), p1 = WebForm.Unique("Paddy"), p2 = WebForm.Unique("Mota"), godown = WebForm.Unique("Godown");
        await web.Get("PartyMaster.aspx");
        // The party is saved as a Farmer, which the edit page later shows in ddlPartyType.
        await web.Post(new() { ["txtPartyName"] = party, ["ddlType"] = "Farmer" }, submit: "btnSave");
        foreach (var p in new[] { p1, p2 })
        {
            await web.Get("ProductMaster.aspx");
            await web.Post(new() { ["txtProduct"] = p }, submit: "btnSave");
        }
        await web.Get("GodwonMaster.aspx");
        await web.Post(new() { ["txtGodownName"] = godown }, submit: "btnSave");

        await web.Get("PurchaseEntry.aspx");
        // The header fields and the first product row go in one post submitted with btnAddProduct,
        // so the row is added while the header is being filled.
        await web.Post(new()
        {
            ["ddlParty"] = web.OptionValue("ddlParty", party), ["ddlPartyType"] = "Farmer", ["ddlGodown"] = web.OptionValue("ddlGodown", godown),
            ["txtVehicle"] = "CG04 1234", ["txtTotalBags"] = "100", ["txtTruckGrossWeight"] = "5000", ["txtJootBags"] = "100",
            ["ddlProduct"] = web.OptionValue("ddlProduct", p1), ["txtGridBags"] = "60", ["txtGridWeight"] = "3000", ["txtGridRate"] = "2000",
        }, submit: "btnAddProduct");
        // The second row posts only product fields. Its 40 bags plus the first row's 60 make 100,
        // which matches txtTotalBags.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", p2), ["txtGridBags"] = "40", ["txtGridWeight"] = "1900", ["txtGridRate"] = "1800" }, submit: "btnAddProduct");
        Assert.Equal(2, web.GridRows("gvProducts").Count);
        return (web, party, p2);
    }

    /// <summary>Saves the truck with the derived fields that entry.js fills, and returns the id of the slip the save opens.</summary>
    static async Task<(WebForm web, string party, string p2, int id)> SavedTruck()
    {
        var (web, party, p2) = await TwoProductTruck();
        // These derived fields are posted by hand. 94200 is 30 quintals at 2000 plus 19 at 1800,
        // or 60000 + 34200, and 4890 kg is the net weight that the slip shows as 48=90.
        await web.Post(new() { ["txtFinalWeight"] = "4890.00", ["txtGrossAmount"] = "94200.00", ["txtFinalAmount"] = "93877.00" }, submit: "btnSaveEntry");
        // Exactly one URL must be listed, and it must be the purchase slip.
        string slip = Assert.Single(web.Opened);
        Assert.StartsWith("PrintSlip.aspx?id=", slip);
        // The id is the text after the only '=' in the URL.
        return (web, party, p2, int.Parse(slip.Split('=')[1]));
    }

    [Fact]
    public async Task SavedTruckOpensSlipWithPartyBagsAndAmounts()
    {
        var (web, party, _, id) = await SavedTruck();
        WebForm.Sql("UPDATE PurchaseEntry SET Note = 'Unload at <Gate 2>' WHERE EntryId = @id", ("id", id)); // stored text, shown as text
        await web.Get("PrintSlip.aspx?id=" + id);
        Assert.Equal(party, web.Text("lblParty"));
        Assert.Equal("100", web.Text("lblTotalBags"));
        Assert.Equal("50=00", web.Text("lblGrossWeight"));
        Assert.Equal("48=90", web.Text("lblNetWeight"));
        // The second cell of each slip row holds that row's bags, in the order the rows were
        // added.
        Assert.Equal(new[] { "60", "40" }, web.GridRows("gvPrint").Select(r => r.Children[1].TextContent));
        // Slip amounts are whole numbers with thousands grouping.
        Assert.Equal("94,200", web.Text("lblGross"));
        Assert.Equal("93,877", web.Text("lblFinalAmount"));
        Assert.Equal("Unload at <Gate 2>", web.Text("lblNote"));
    }

    [Fact]
    public async Task BagsNotAddingUpToKantaBagsAreRefused()
    {
        var (web, _, p2) = await TwoProductTruck();
        // Only txtTotalBags changes. The grid's 100 bags against 90 stops the save, and no slip is
        // listed.
        await web.Post(new() { ["txtTotalBags"] = "90" }, submit: "btnSaveEntry");
        Assert.Contains("Error: Total loaded bags (100) does not match Kanta entry bags (90) boss!", web.Alerts);
        Assert.Empty(web.Opened);

        // A fractional bag count is refused, and the grid keeps its two rows.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", p2), ["txtGridBags"] = "12.5", ["txtGridWeight"] = "600" }, submit: "btnAddProduct");
        Assert.Contains("Please allocate bags validation details correctly first boss!", web.Alerts);
        Assert.Equal(2, web.GridRows("gvProducts").Count);
    }

    [Fact]
    public async Task ListFindsEntryBySearchAndDateAndPrintsItsSlip()
    {
        var (web, party, _, id) = await SavedTruck();
        await web.Get("PurchEntryList.aspx");
        // Searching by the unique party name yields exactly one row.
        await web.Post(new() { ["txtSearch"] = party }, submit: "btnSearch");
        Assert.Contains(party, Assert.Single(web.GridRows("gvList")).TextContent);

        string today = DateTime.Today.ToString("yyyy-MM-dd"), yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
        // The entry is dated today, so a today-to-today range includes it and the range on the
        // next post leaves it out.
        await web.Post(new() { ["txtSearch"] = "", ["txtFromDate"] = today, ["txtToDate"] = today }, submit: "btnSearch");
        Assert.Contains(web.GridRows("gvList"), r => r.TextContent.Contains(party));
        await web.Post(new() { ["txtFromDate"] = yesterday, ["txtToDate"] = yesterday }, submit: "btnSearch");
        Assert.DoesNotContain(web.GridRows("gvList"), r => r.TextContent.Contains(party));
        // A blank From date is refused with an alert.
        await web.Post(new() { ["txtFromDate"] = "" }, submit: "btnSearch");
        Assert.Contains("Please enter valid From and To dates", web.Alerts);

        // The search is set again before Print, so the party's row is in the grid.
        await web.Post(new() { ["txtSearch"] = party, ["txtFromDate"] = today, ["txtToDate"] = today }, submit: "btnSearch");
        await web.RowCommand("gvList", party, "Print");
        Assert.Contains("PrintSlip.aspx?id=" + id, web.Opened);
    }

    [Fact]
    public async Task EditLoadsEntryAndSavesChangedRate()
    {
        var (web, party, p2, id) = await SavedTruck();
        await web.Get("PurchaseEntryEdit.aspx?id=" + id);
        Assert.Equal("100", web.Text("txtTotalBags"));
        Assert.Equal("50=00", web.Text("txtTruckGrossWeight"));
        Assert.Equal("Farmer", web.Text("ddlPartyType"));
        Assert.Equal(2, web.GridRows("gvProducts").Count);

        // p2's row is removed and p2 is chosen again by a postback on ddlProduct. The row is then
        // re-added at 2100, with its weight written in the page's equals-sign form.
        await web.RowCommand("gvProducts", p2, "Delete");
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", p2) }, target: "ddlProduct");
        await web.Post(new() { ["txtGridBags"] = "40", ["txtGridWeight"] = "19=00", ["txtGridRate"] = "2100" }, submit: "btnAddProduct");
        // 30 quintals at 2000 plus 19 at 2100 give 60000 + 39900 = 99900.
        Assert.Equal("99900.00", web.Text("txtGrossAmount"));
        await web.Post(new() { ["txtMoisture"] = "2", ["txtDiscountPer"] = "1", ["txtDiscountAmt"] = "999" }, submit: "btnUpdate");

        // Update sends the browser back to the list page, where the search that follows runs.
        Assert.EndsWith("PurchEntryList.aspx", web.Url);
        // Moisture 2 plus discount 999 stored gives 1001.
        Assert.Equal(1001m, WebForm.Sql("SELECT Moisture + DiscountAmount FROM PurchaseEntry WHERE EntryId=@id", ("id", id)));
        await web.Post(new() { ["txtSearch"] = party }, submit: "btnSearch");
        Assert.Contains("99577.00", Assert.Single(web.GridRows("gvList")).TextContent); // 99900 - hamali 400 - dharmkata 70 + brokerage 146.70
        // PurchaseDetails holds the product by its name, p2, with the new rate.
        Assert.Equal(2100m, WebForm.Sql("SELECT Rate FROM PurchaseDetails WHERE EntryId=@id AND Product=@p", ("id", id), ("p", p2)));

        await web.Get("PurchaseEntryEdit.aspx?id=" + id); // no gross weight: the deductions leave a negative final weight
        // Selecting the product posts back with the gross weight blank, which recomputes the final
        // weight shown.
        await web.Post(new() { ["txtTruckGrossWeight"] = "", ["ddlProduct"] = web.OptionValue("ddlProduct", p2) }, target: "ddlProduct");
        Assert.Equal("-1.30", web.Text("txtFinalWeight"));
    }

    [Fact]
    public async Task DeleteRemovesEntryAndItsDetails()
    {
        var (web, party, _, id) = await SavedTruck();
        await web.Get("PurchEntryList.aspx");
        await web.Post(new() { ["txtSearch"] = party }, submit: "btnSearch");
        await web.RowCommand("gvList", party, "Delete");
        Assert.Contains("Truck Entry Log Deleted Successfully!", web.Alerts);
        Assert.Empty(web.GridRows("gvList"));
        // Deleting from the list removes the header row and all its detail rows.
        Assert.Equal(0L, WebForm.Sql("SELECT COUNT(*) FROM PurchaseEntry WHERE EntryId=@id", ("id", id)));
        Assert.Equal(0L, WebForm.Sql("SELECT COUNT(*) FROM PurchaseDetails WHERE EntryId=@id", ("id", id)));
    }
}
