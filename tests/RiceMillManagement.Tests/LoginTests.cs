/*
 * Checks login through a web session: the admin reaches the dashboard with his full name, a wrong
 * password stays on the login page with a message, logout sends the dashboard back to login, and
 * an operator account sees neither the master data block nor backup.
 */
namespace RiceMillManagement.Tests;

public class LoginTests
{
    [Fact]
    public async Task AdminLoginReachesDashboardWithFullName()
    {
        var web = await WebForm.LoggedIn();
        Assert.Equal("Mill Administrator", web.Text("lblUser"));
    }

    [Fact]
    public async Task WrongPasswordStaysOnLoginWithMessage()
    {
        var web = new WebForm();
        await web.Get("Login.aspx");
        await web.Post(new() { ["txtUserName"] = "admin", ["txtPassword"] = "wrong" }, submit: "btnLogin");
        Assert.EndsWith("Login.aspx", web.Url);
        Assert.Equal("Invalid Username or Password", web.Text("lblMsg"));
    }

    [Fact]
    public async Task AfterLogoutDashboardSendsBackToLogin()
    {
        var web = await WebForm.LoggedIn();
        await web.Get("Logout.aspx");
        await web.Get("Dashboard.aspx");
        Assert.EndsWith("Login.aspx", web.Url);
    }

    [Fact]
    public async Task OperatorDashboardHasNoMasterDataOrBackup()
    {
        // Spaces are removed from the generated name before it is stored as UserName.
        string user = WebForm.Unique("op").Replace(" ", "");
        WebForm.Sql("INSERT INTO UserMaster (UserName, Password, FullName, UserRole) VALUES (@u, 'op123', 'Operator One', 'OPERATOR')", ("u", user));

        // The master pages and the backup page; the admin dashboard must mention each, the
        // operator's none.
        string[] adminPages = ["ProductMaster.aspx", "VarietyMaster.aspx", "BrokerMaster.aspx", "GodwonMaster.aspx", "PartyMaster.aspx", "Backup.aspx"];
        var admin = await WebForm.LoggedIn();
        Assert.NotNull(admin.Element("divMaster"));
        Assert.NotNull(admin.Element("btnBackup"));
        Assert.All(adminPages, page => Assert.Contains(page, admin.Html));

        var op = await WebForm.LoggedIn(user, "op123");
        Assert.Null(op.Element("divMaster"));
        Assert.Null(op.Element("btnBackup"));
        Assert.All(adminPages, page => Assert.DoesNotContain(page, op.Html));
        // The operator still gets purchase entry, so the dashboard is not simply empty.
        Assert.Contains("PurchaseEntry.aspx", op.Html);
    }
}
