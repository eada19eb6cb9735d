/*
 * Drives the trading-deal page through the WebForm HTTP client and checks the results both in the
 * returned HTML and directly in the database. Masters creates fresh party, product, variety and
 * broker records on the master pages, and Fill then selects them on the deal page, so Masters must
 * run first on the same client. Deal looks up the deal row by its party's name, which is unique
 * per run, so each test reads only its own deal.
 */
namespace RiceMillManagement.Tests;

public class TradingDealTests
{
    /// <summary>A party (Trader), a product with one variety and a broker, made through the master pages.</summary>
    static async Task<(string Party, string Product, string Variety, string Broker)> Masters(WebForm web)
    {
        // The GUID fragment from Unique keeps names distinct across runs; the party name later
        // finds the deal in both the grid and SQL.
        string party = WebForm.Unique("Deal Party"), product = WebForm.Unique("Deal Product"),
            variety = WebForm.Unique("Deal Variety"), broker = WebForm.Unique("Deal Broker");
        await web.Get("PartyMaster.aspx");
        await web.Post(new() { ["txtPartyName"] = party, ["ddlType"] = "Trader" }, submit: "btnSave");
        await web.Get("ProductMaster.aspx");
        await web.Post(new() { ["txtProduct"] = product }, submit: "btnSave");
        await web.Get("VarietyMaster.aspx");
        // OptionValue reads the page just loaded, which lists the product created a step earlier,
        // and matches it by text prefix.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", product), ["txtVariety"] = variety }, submit: "btnSave");
        await web.Get("BrokerMaster.aspx");
        await web.Post(new() { ["txtBroker"] = broker }, submit: "btnSave");
        return (party, product, variety, broker);
    }

    /// <summary>Opens the deal page and picks party and product (each posts back), then variety and broker.</summary>
    static async Task<WebForm> Fill(WebForm web, (string Party, string Product, string Variety, string Broker) m)
    {
        await web.Get("TradingDeal.aspx");
        await web.Post(new() { ["ddlParty"] = web.OptionValue("ddlParty", m.Party) }, target: "ddlParty");
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", m.Product) }, target: "ddlProduct");
        // With neither submit nor target, this posts the chosen values with an empty
        // __EVENTTARGET.
        await web.Post(new() { ["ddlVariety"] = web.OptionValue("ddlVariety", m.Variety), ["ddlBroker"] = web.OptionValue("ddlBroker", m.Broker) });
        return web;
    }

    static object Deal(string party, string column) =>
        WebForm.Sql($"SELECT d.{column} FROM TradingDeal d JOIN PartyMaster p ON p.PartyId = d.PartyId WHERE p.PartyName = @p", ("p", party));

    [Fact]
    public async Task PendingDealIsSavedWithoutAdvanceThenFinalisedThroughEdit()
    {
        var web = await WebForm.LoggedIn();
        var m = await Masters(web);
        await Fill(web, m);
        Assert.Equal("Trader", web.Text("txtPartyType"));
        Assert.NotNull(web.Element("txtAdvance").GetAttribute("disabled"));

        // A blank deal date must be refused: no "Saved" alert and no row written.
        await web.Post(new() { ["txtDealDate"] = "" }, submit: "btnSave");
        Assert.DoesNotContain(web.Alerts, a => a.Contains("Saved"));
        Assert.Null(Deal(m.Party, "DealId"));

        await web.Post(new() { ["txtDealDate"] = "2026-03-01", ["txtBags"] = "50", ["txtGrossWeight"] = "2550", ["txtNetWeight"] = "2500",
            ["txtRate"] = "2100", ["txtMoisture"] = "14", ["txtAdvance"] = "5000", ["ddlReceiveType"] = "Party Godown" }, submit: "btnSave");
        Assert.Contains("Deal Saved Successfully ✅", web.Alerts);
        Assert.Equal(0m, Deal(m.Party, "AdvanceAmount"));
        Assert.Equal("Trader", Deal(m.Party, "PartyType"));
        var row = web.GridRows("gvDeals").Single(r => r.TextContent.Contains(m.Party)).TextContent;
        // A date posted as 2026-03-01 is shown in the grid as 01-03-2026.
        Assert.Contains("01-03-2026", row);
        Assert.Contains("Pending", row);
        Assert.Contains(m.Variety, row);

        await web.RowCommand("gvDeals", m.Party, "Edit");
        Assert.Equal("50", web.Text("txtBags"));
        Assert.Equal("Trader", web.Text("txtPartyType"));
        Assert.Equal(web.OptionValue("ddlVariety", m.Variety), web.Text("ddlVariety"));
        Assert.Equal("Party Godown", web.Text("ddlReceiveType"));
        // The status postback re-enables txtAdvance, so this time the advance can be saved.
        await web.Post(new() { ["ddlStatus"] = "Final" }, target: "ddlStatus");
        Assert.Null(web.Element("txtAdvance").GetAttribute("disabled"));
        await web.Post(new() { ["txtAdvance"] = "5000", ["txtFinalDate"] = "2026-03-05" }, submit: "btnSave");

        Assert.Contains("Deal Updated Successfully ✅", web.Alerts);
        // A count of one proves the edit updated the row rather than inserting a second one.
        // PostgreSQL's COUNT returns bigint, hence 1L.
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM TradingDeal d JOIN PartyMaster p ON p.PartyId = d.PartyId WHERE p.PartyName = @p", ("p", m.Party)));
        Assert.Equal(5000m, Deal(m.Party, "AdvanceAmount"));
        row = web.GridRows("gvDeals").Single(r => r.TextContent.Contains(m.Party)).TextContent;
        Assert.Contains("Final", row);
        Assert.Contains("05-03-2026", row);
    }

    [Fact]
    public async Task ClearEmptiesTheForm()
    {
        var web = await WebForm.LoggedIn();
        await Fill(web, await Masters(web));
        await web.Post(new() { ["txtBags"] = "10", ["txtRemarks"] = "x" }, submit: "btnClear");
        Assert.Equal("0", web.Text("ddlParty"));
        Assert.Equal("0", web.Text("ddlProduct"));
        Assert.Equal(new() { "--Select--" }, web.Options("ddlVariety"));
        // Joining the four values checks in one assert that all of them are empty.
        Assert.Equal("", web.Text("txtPartyType") + web.Text("txtBags") + web.Text("txtRemarks") + web.Text("hfDealId"));
        Assert.Equal("Pending", web.Text("ddlStatus"));
    }
}
