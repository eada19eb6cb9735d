/*
 * Drives the product, variety, broker, godown and party master pages through a logged-in WebForm
 * session and checks each page's alerts and grid rows, and the database where the page alone can't
 * show a result. The helpers read grids by row text. InGrid and Cells use the first row whose text
 * contains the given string, so a name also matches its renamed form with " R" appended. Click
 * fills a row's text boxes before firing one of that row's links. Each test makes its own names
 * with WebForm.Unique, so rows from other tests or earlier runs don't match.
 */
namespace RiceMillManagement.Tests;

public class MasterDataTests
{
    // Clicks a grid row's link, posting the row's edit boxes with the given values in their order.
    static Task<WebForm> Click(WebForm web, string grid, string rowText, string link, params string[] boxes)
    {
        // Takes the first row whose text contains rowText and that row's text inputs in document
        // order. First throws if no row matches.
        var inputs = web.GridRows(grid).First(r => r.TextContent.Contains(rowText)).QuerySelectorAll("input[type=text]").ToList();
        // Pairs the i-th value with the i-th input's name attribute. Values must therefore follow
        // the row's box order and must not outnumber its boxes. With no values, an empty set of
        // fields goes with the link.
        return web.RowCommand(grid, rowText, link, boxes.Select((v, i) => (inputs[i].GetAttribute("name"), v)).ToDictionary(f => f.Item1, f => f.Item2));
    }

    /// <summary>
    /// This is a substring match, so InGrid(name) is also true for a row showing name + " R".
    /// </summary>
    static bool InGrid(WebForm web, string grid, string text) => web.GridRows(grid).Any(r => r.TextContent.Contains(text));

    /// <summary>
    /// Joins every trimmed td of the first matching row with "|", so a test can check a row's
    /// leading columns with StartsWith, for example "name|Rented|Station Road|".
    /// </summary>
    static string Cells(WebForm web, string grid, string text) =>
        string.Join("|", web.GridRows(grid).First(r => r.TextContent.Contains(text)).QuerySelectorAll("td").Select(c => c.TextContent.Trim()));

    static async Task<WebForm> AddProduct(WebForm web, string name)
    {
        // Loads the page before posting, so each call starts from ProductMaster.aspx whatever page
        // the session was on.
        await web.Get("ProductMaster.aspx");
        return await web.Post(new() { ["txtProduct"] = name }, submit: "btnSave");
    }

    [Fact]
    public async Task ProductAddEditDelete()
    {
        var web = await WebForm.LoggedIn();
        string name = WebForm.Unique("Paddy"), renamed = name + " R";
        await AddProduct(web, name);
        Assert.Contains("Saved Successfully", web.Alerts);
        Assert.True(InGrid(web, "gvProduct", name));

        // EditRow loads the row into txtProduct, and the btnSave that follows renames the product
        // instead of adding one, as the count below shows.
        await web.RowCommand("gvProduct", name, "EditRow");
        Assert.Equal(name, web.Text("txtProduct"));
        await web.Post(new() { ["txtProduct"] = renamed }, submit: "btnSave");
        Assert.True(InGrid(web, "gvProduct", renamed));
        // LIKE name% matches both the old and the renamed name. A count of 1 proves the edit
        // updated the row rather than inserting a second one.
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM ProductMaster WHERE ProductName COLLATE \"default\" LIKE @n", ("n", name + "%")));

        await web.RowCommand("gvProduct", renamed, "DeleteRow");
        Assert.Contains("Deleted Successfully", web.Alerts);
        // name is a prefix of renamed, so this checks that neither form is left in the grid.
        Assert.False(InGrid(web, "gvProduct", name));
    }

    [Fact]
    public async Task ProductNeedsNameAndMustBeNew()
    {
        var web = await WebForm.LoggedIn();
        // A name made only of spaces is refused as if it were empty.
        await AddProduct(web, "  ");
        Assert.Contains("Enter Product Name", web.Alerts);

        string name = WebForm.Unique("Wheat");
        await AddProduct(web, name);
        // A repeat of the same name is refused, and so is an upper-cased copy of it: the duplicate
        // check ignores case.
        await AddProduct(web, name);
        Assert.Contains("Product already exists", web.Alerts);
        await AddProduct(web, name.ToUpperInvariant());
        Assert.Contains("Product already exists", web.Alerts);
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM ProductMaster WHERE ProductName = @n", ("n", name)));
    }

    [Fact]
    public async Task VarietyAddEditDelete()
    {
        var web = await WebForm.LoggedIn();
        string product = WebForm.Unique("Rice"), variety = WebForm.Unique("Sona"), renamed = variety + " R";
        await AddProduct(web, product);
        await web.Get("VarietyMaster.aspx");
        // The product is chosen by its option value, looked up from the option whose text is the
        // product name.
        await web.Post(new() { ["ddlProduct"] = web.OptionValue("ddlProduct", product), ["txtVariety"] = variety }, submit: "btnSave");
        // The first cell must hold the variety and the second its product.
        Assert.StartsWith($"{variety}|{product}|", Cells(web, "gvVariety", variety));

        // Edit carries no box values. It loads both the variety name and its product back into the
        // form.
        await Click(web, "gvVariety", variety, "Edit");
        Assert.Equal(variety, web.Text("txtVariety"));
        Assert.Equal(web.OptionValue("ddlProduct", product), web.Text("ddlProduct"));
        await web.Post(new() { ["txtVariety"] = renamed }, submit: "btnSave");
        Assert.True(InGrid(web, "gvVariety", renamed));
        string next = WebForm.Unique("Mahamaya"); // the next save after an edit adds a new variety
        await web.Post(new() { ["txtVariety"] = next }, submit: "btnSave");
        Assert.True(InGrid(web, "gvVariety", renamed) && InGrid(web, "gvVariety", next));

        await Click(web, "gvVariety", renamed, "Delete");
        // The deleted row is checked by the original name, which is a prefix of renamed. The row
        // for next stays.
        Assert.False(InGrid(web, "gvVariety", variety));
    }

    [Fact]
    public async Task VarietyNeedsProduct()
    {
        var web = await WebForm.LoggedIn();
        string variety = WebForm.Unique("Orphan");
        await web.Get("VarietyMaster.aspx");
        // No ddlProduct is posted, so the save must stop at the product check and add nothing.
        await web.Post(new() { ["txtVariety"] = variety }, submit: "btnSave");
        Assert.Contains("Select Product", web.Alerts);
        Assert.False(InGrid(web, "gvVariety", variety));
    }

    [Fact]
    public async Task BrokerAddEditDelete()
    {
        var web = await WebForm.LoggedIn();
        string name = WebForm.Unique("Broker"), renamed = name + " R";
        await web.Get("BrokerMaster.aspx");
        await web.Post(new() { ["txtBroker"] = name }, submit: "btnSave");
        Assert.True(InGrid(web, "gvBroker", name));

        await Click(web, "gvBroker", name, "Edit");
        Assert.Equal(name, web.Text("txtBroker"));
        await web.Post(new() { ["txtBroker"] = renamed }, submit: "btnSave");
        Assert.True(InGrid(web, "gvBroker", renamed));
        // Once an edit is saved, the name box is emptied.
        Assert.Equal("", web.Text("txtBroker"));

        await Click(web, "gvBroker", renamed, "Delete");
        Assert.False(InGrid(web, "gvBroker", name));
    }

    [Fact]
    public async Task GodownAddEditDelete()
    {
        var web = await WebForm.LoggedIn();
        string name = WebForm.Unique("Godown"), renamed = name + " R";
        await web.Get("GodwonMaster.aspx");
        await web.Post(new() { ["txtGodownName"] = name, ["ddlType"] = "Rented", ["txtAddress"] = "Station Road" }, submit: "btnSave");
        Assert.Contains("Godown Saved Successfully", web.Alerts);
        Assert.StartsWith($"{name}|Rented|Station Road|", Cells(web, "gvGodown", name));

        // Edit switches the row to inline editing. The name then sits inside an input, which
        // TextContent doesn't include, so the row is found by its Cancel link text.
        await Click(web, "gvGodown", name, "Edit");
        await Click(web, "gvGodown", "Cancel", "Cancel");
        Assert.True(InGrid(web, "gvGodown", name));
        await Click(web, "gvGodown", name, "Edit");
        // Update fills the edit row's three text boxes in order: name, type and address. In this
        // row the type box takes free text such as Mill Godown.
        await Click(web, "gvGodown", "Update", "Update", renamed, "Mill Godown", "Canal Road");
        Assert.Contains("Record Updated Successfully", web.Alerts);
        Assert.StartsWith($"{renamed}|Mill Godown|Canal Road|", Cells(web, "gvGodown", renamed));

        await Click(web, "gvGodown", renamed, "Delete");
        Assert.Contains("Record Deleted Successfully", web.Alerts);
        Assert.False(InGrid(web, "gvGodown", name));
    }

    [Fact]
    public async Task PartyAddEditDelete()
    {
        var web = await WebForm.LoggedIn();
        string name = WebForm.Unique("Ramesh"), renamed = name + " R";
        await web.Get("PartyMaster.aspx");
        // The type list must hold exactly these three options, in this order.
        Assert.Equal(new List<string> { "Farmer", "Trader", "Society" }, web.Options("ddlType"));
        await web.Post(new() { ["txtPartyName"] = name, ["ddlType"] = "Trader", ["txtNarration"] = "Village" }, submit: "btnSave");
        Assert.Contains("Saved Successfully", web.Alerts);
        // A narration is shown in brackets after the name in the first cell.
        Assert.StartsWith($"{name} [Village]|Trader|", Cells(web, "gvParty", name));

        await Click(web, "gvParty", name, "Edit");
        Assert.Equal("Trader", web.Text("ddlType"));
        await web.Post(new() { ["txtPartyName"] = renamed, ["ddlType"] = "Society", ["txtNarration"] = "" }, submit: "btnSave");
        // With the narration emptied the brackets go too. The row is still found by name, which is
        // a prefix of renamed.
        Assert.StartsWith($"{renamed}|Society|", Cells(web, "gvParty", name));
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM PartyMaster WHERE PartyName COLLATE \"default\" LIKE @n", ("n", name + "%")));

        await Click(web, "gvParty", renamed, "Delete");
        Assert.False(InGrid(web, "gvParty", name));
    }

    [Fact]
    public async Task PartyNeedsNameAndMustBeNew()
    {
        var web = await WebForm.LoggedIn();
        await web.Get("PartyMaster.aspx");
        // A single space counts as no name.
        await web.Post(new() { ["txtPartyName"] = " " }, submit: "btnSave");
        Assert.Contains("Enter Party Name", web.Alerts);

        string name = WebForm.Unique("Suresh");
        // The first save leaves out ddlType and the repeats set Farmer. The duplicate check
        // therefore depends neither on the type nor on case.
        await web.Post(new() { ["txtPartyName"] = name }, submit: "btnSave");
        await web.Post(new() { ["txtPartyName"] = name, ["ddlType"] = "Farmer" }, submit: "btnSave");
        Assert.Contains("Party Already Exists", web.Alerts);
        await web.Post(new() { ["txtPartyName"] = name.ToUpperInvariant(), ["ddlType"] = "Farmer" }, submit: "btnSave");
        Assert.Contains("Party Already Exists", web.Alerts);
        Assert.Equal(1L, WebForm.Sql("SELECT COUNT(*) FROM PartyMaster WHERE PartyName = @n", ("n", name)));
    }
}
