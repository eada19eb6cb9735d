/*
 * Covers sale entries. SaveSale builds a Society party, two products and a godown through the
 * master pages, then fills SaleEntry.aspx and saves it. Both tests reuse that saved sale for the
 * slip, the list, editing and deletion. Product rows are added one at a time, each after a
 * postback on ddlProduct, and a grid command can remove a row before the save. The save is checked
 * against the grid: the Kanta bag count must equal the grid's total bags.
 */
namespace RiceMillManagement.Tests;

public class SaleTests
{
    // A Society party, two products and a godown made through the master pages; then a sale of
    // 30 bags / 1500 kg of the first at 2000 and 20 bags / 1000 kg of the second at 1500 (45000).
    static async Task<(WebForm web, string party, int id)> SaveSale()
    {
        var web = await WebForm.LoggedIn();
        string party = WebForm.Unique("Buyer"), rice = WebForm.Unique("Rice"), broken = WebForm.Unique("Broken"), godown = WebForm.Unique("Godown");
        await web.Get("PartyMaster.aspx");
        await web.Post(new() { ["txtPartyName"] = party, ["ddlType"] = "Society" }, submit: "btnSave");
        foreach (var p in new[] { rice, broken })
        {
            await web.Get("ProductMaster.aspx");
            await web.Post(new() { ["txtProduct"] = p }, submit: "btnSave");
        }
        await web.Get("GodwonMaster.aspx");
        await web.Post(new() { ["txtGodownName"] = godown }, submit: "btnSave");

        await web.Get("SaleEntry.aspx");
        // The party postback fills ddlPartyType from the party's saved type.
        await web.Post(new() { ["ddlParty"] = web.OptionValue("ddlParty", party) }, target: "ddlParty");
        Assert.Equal("Society", web.Text("ddlPartyType"));
        // The third row, 5 bags of rice, is added only to be deleted.
        foreach (var (p, bags, kg, rate) in new[] { (rice, "30", "1500", "2000"), (broken, "20", "1000", "1500"), (rice, "5", "250", "2000") })
        {
            await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", p) }, target: "ddlProduct");
            await web.Post(new() { ["txtGridBags"] = bags, ["txtGridWeight"] = kg, ["txtGridRate"] = rate }, submit: "btnAddProduct");
        }
        Assert.Equal(3, web.GridRows("gvProducts").Count);
        // Found by its 250.00 weight text, which no other row contains. Deleting it leaves 30 + 20
        // = 50 bags.
        await web.RowCommand("gvProducts", "250.00", "Delete");
        Assert.Equal(2, web.GridRows("gvProducts").Count);

        // The derived totals are posted by hand. The gross 45000 is 15 quintals at 2000 plus 10 at
        // 1500.
        var form = new Dictionary<string, string>
        {
            ["txtVehicle"] = "CG04 AB 1234", ["txtTotalBags"] = "49", ["txtTruckGrossWeight"] = "2600", ["txtFinalWeight"] = "2500",
            ["txtGrossAmount"] = "45000", ["txtNetAmount"] = "45000", ["txtHamaliRate"] = "4", ["txtHamali"] = "200",
            ["txtDharmkataAmt"] = "50", ["ddlGodown"] = web.OptionValue("ddlGodown", godown),
        };
        await web.Post(form, submit: "btnSaveEntry");
        // The grid's 50 bags against the posted 49 stops the save.
        Assert.Contains("Error: Total loaded bags (50) does not match Kanta entry bags (49) boss!", web.Alerts);

        form["txtTotalBags"] = "50";
        await web.Post(form, submit: "btnSaveEntry");
        Assert.Contains("Full Truck Sale Invoice Saved Successfully!", web.Alerts);
        string slip = Assert.Single(web.Opened);
        // The id is the text after "id=" in the single listed URL.
        return (web, party, int.Parse(slip.Split("id=")[1]));
    }

    [Fact]
    public async Task SaleIsSavedCheckedForBagsAndPrinted()
    {
        var (web, party, id) = await SaveSale();
        // Detail weights are stored in quintals, so 1500 kg plus 1000 kg sum to 25.
        Assert.Equal(25m, WebForm.Sql("SELECT SUM(Weight) FROM SaleDetails WHERE EntryId = @id", ("id", id)));

        await web.Get($"PrintSaleSlip.aspx?id={id}");
        Assert.Equal(party, web.Text("lblParty"));
        Assert.Equal("50", web.Text("lblTotalBags"));
        // 44750 is the 45000 gross less hamali 200 and dharmkata 50.
        Assert.Equal("44,750", web.Text("lblFinalAmount"));
        Assert.Equal(2, web.GridRows("gvPrint").Count);
        // Either slip row may hold the 1500 kg line, so both rows' text is searched for 15=00.
        Assert.Contains("15=00", web.GridRows("gvPrint")[0].TextContent + web.GridRows("gvPrint")[1].TextContent);

        await web.Get("SaleEntry.aspx");
        // Saving with an empty product grid is refused.
        await web.Post(new() { ["txtTotalBags"] = "0" }, submit: "btnSaveEntry");
        Assert.Contains("Product items grid cannot be empty boss!", web.Alerts);
        // Picks the second option in the product list. A fractional bag count is refused.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", web.Options("ddlProduct")[1]), ["txtGridBags"] = "2.5", ["txtGridWeight"] = "100" }, submit: "btnAddProduct");
        Assert.Contains("Please allocate bags validation details correctly first boss!", web.Alerts);
    }

    [Fact]
    public async Task SaleIsListedEditedAndDeleted()
    {
        var (web, party, id) = await SaveSale();
        await web.Get("SaleEntryList.aspx");
        await web.Post(new() { ["txtSearch"] = party }, submit: "btnSearch");
        Assert.Equal("Total Sale Records : 1", web.Text("lblCount"));
        var row = Assert.Single(web.GridRows("gvList"));
        // A Society party's type label carries the badge-s class.
        Assert.Equal("badge-s", row.QuerySelector("[id$='lblPartyType']").ClassName);
        Assert.NotNull(row.QuerySelector($"a[href='SaleEdit.aspx?id={id}']"));
        await web.RowCommand("gvList", party, "Print");
        Assert.Contains($"PrintSaleSlip.aspx?id={id}", web.Opened);

        await web.Get($"SaleEdit.aspx?id={id}");
        Assert.Equal("50", web.Text("txtTotalBags"));
        // The 2600 kg gross weight comes back as 26=00.
        Assert.Equal("26=00", web.Text("txtTruckGrossWeight"));
        Assert.Equal("Society", web.Text("ddlPartyType"));
        Assert.Equal(2, web.GridRows("gvProducts").Count);
        await web.Post(new() { ["txtVehicle"] = "CG07 ZZ 9", ["txtAdvance"] = "1000", ["txtDiscountAmt"] = "500" }, submit: "btnUpdate");
        Assert.Equal("43328.00", web.Text("txtFinalAmount")); // shown as saved: the discount taken off
        Assert.Contains("Sale Invoice Updated Successfully!", web.Alerts);
        Assert.Equal("CG07 ZZ 9", WebForm.Sql("SELECT VehicleNo FROM SaleEntry WHERE EntryId = @id", ("id", id)));
        // The update leaves the detail weights at 25.
        Assert.Equal(25m, WebForm.Sql("SELECT SUM(Weight) FROM SaleDetails WHERE EntryId = @id", ("id", id)));
        Assert.Equal(43328m, WebForm.Sql("SELECT FinalAmount FROM SaleEntry WHERE EntryId = @id", ("id", id)));

        await web.Get($"SaleEdit.aspx?id={id}"); // a product row added without a rate
        // A row with an empty rate is still accepted into the grid. Nothing is saved, because no
        // update follows.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", web.Options("ddlProduct")[1]), ["txtGridBags"] = "2", ["txtGridWeight"] = "1=00", ["txtGridRate"] = "" }, submit: "btnAddProduct");
        Assert.Equal(3, web.GridRows("gvProducts").Count);

        await web.Get("SaleEntryList.aspx");
        await web.RowCommand("gvList", party, "Delete");
        Assert.DoesNotContain(web.GridRows("gvList"), r => r.TextContent.Contains(party));
        Assert.Equal(0L, WebForm.Sql("SELECT COUNT(*) FROM SaleEntry WHERE EntryId = @id", ("id", id)));
    }
}
