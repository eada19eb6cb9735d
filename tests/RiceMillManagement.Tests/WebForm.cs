using System.Net;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Npgsql;

namespace RiceMillManagement.Tests;

/// <summary>A browser for Web Forms pages over HTTP: cookies, the form's fields and postbacks, redirects.</summary>
public class WebForm
{
    public const string BaseUrl = "http://127.0.0.1:8080/";
    public const string Db = "Host=127.0.0.1;Username=ricemill;Password=ricemill;Database=lorrovikdb";

    /// <summary>
    /// The cookie container keeps the session and login cookies across every request this client
    /// makes.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };

    public string Url { get; private set; }
    public string Html { get; private set; }
    public IHtmlDocument Doc { get; private set; }

    /// <summary>A client logged in as the given user (the ADMIN user of the schema by default).</summary>
    public static async Task<WebForm> LoggedIn(string user = "admin", string password = "admin123")
    {
        var web = new WebForm();
        await web.Get("Login.aspx");
        await web.Post(new() { ["txtUserName"] = user, ["txtPassword"] = password }, submit: "btnLogin");
        // A successful login is judged only by landing on the dashboard after redirects.
        Assert.EndsWith("Dashboard.aspx", web.Url);
        return web;
    }

    public async Task<WebForm> Get(string url) => await Load(await http.GetAsync(url));

    /// <summary>Posts the page's form back: its current field values, overridden by <paramref name="fields"/>
    /// (a field is named by its ID's tail, e.g. txtName for ctl00$MainContent$txtName), with the submit
    /// button named, or with __EVENTTARGET / __EVENTARGUMENT as __doPostBack sets them.</summary>
    public async Task<WebForm> Post(Dictionary<string, string> fields = null, string submit = null, string target = null, string argument = "")
    {
        // Only the first form is posted, as a Web Forms page has a single server form.
        var form = Doc.Forms[0];
        var values = new List<KeyValuePair<string, string>>();
        foreach (var el in form.Elements)
        {
            string name = el.GetAttribute("name");
            // Nameless and disabled controls are left out, as a browser leaves them out.
            if (string.IsNullOrEmpty(name) || el.HasAttribute("disabled")) continue;
            switch (el)
            {
                // Buttons are sent only when named as the submit, as a browser sends only the
                // clicked button.
                case IHtmlInputElement input when input.Type is "submit" or "button" or "image":
                    if (submit != null && NameMatches(name, submit)) values.Add(new(name, input.Value));
                    continue;
                case IHtmlInputElement input when input.Type is "checkbox" or "radio":
                    // A checked box without a value attribute posts "on"; an unchecked one posts
                    // nothing.
                    if (input.IsChecked) values.Add(new(name, input.GetAttribute("value") ?? "on"));
                    continue;
                case IHtmlInputElement input:
                    values.Add(new(name, input.Value));
                    continue;
                case IHtmlSelectElement select:
                    // With no option selected, the first option is posted, matching browser
                    // behaviour.
                    var chosen = select.Options.FirstOrDefault(o => o.IsSelected) ?? select.Options.FirstOrDefault();
                    if (chosen != null) values.Add(new(name, chosen.Value));
                    continue;
                case IHtmlTextAreaElement area:
                    values.Add(new(name, area.Value));
                    continue;
            }
        }
        foreach (var (key, value) in fields ?? new())
        {
            // An override replaces the matching field in place of adding a duplicate; a null value
            // drops the field.
            int i = values.FindIndex(v => NameMatches(v.Key, key));
            // A key not on the form is sent under the full name of any element that matches it, or
            // else as given.
            string name = i >= 0 ? values[i].Key : FieldName(key);
            if (i >= 0) values.RemoveAt(i);
            if (value != null) values.Add(new(name, value));
        }
        // The page's hidden postback fields are dropped so that exactly one pair is sent.
        values.RemoveAll(v => v.Key is "__EVENTTARGET" or "__EVENTARGUMENT");
        values.Add(new("__EVENTTARGET", target == null ? "" : FieldName(target)));
        values.Add(new("__EVENTARGUMENT", argument));
        // A missing action posts back to the current page's URL.
        var action = new Uri(new Uri(Url), form.GetAttribute("action") ?? "");
        return await Load(await http.PostAsync(action, new FormUrlEncodedContent(values)));
    }

    /// <summary>Posts back through a grid's command link or button whose postback argument, ID, text or
    /// name holds <paramref name="command"/> and which sits in the row that contains <paramref name="rowText"/>.</summary>
    public async Task<WebForm> RowCommand(string gridId, string rowText, string command, Dictionary<string, string> fields = null)
    {
        var row = GridRows(gridId).FirstOrDefault(r => r.TextContent.Contains(rowText))
            ?? throw new Xunit.Sdk.XunitException($"no row with '{rowText}' in {gridId}:\n{Html}");
        foreach (var el in row.QuerySelectorAll("a, input[type=submit], input[type=button], input[type=image], button"))
        {
            // A null href or onclick joins as empty, so a __doPostBack call in either one is
            // found.
            string postBack = el.GetAttribute("href") + " " + el.GetAttribute("onclick");
            var m = Regex.Match(postBack, @"__doPostBack\('([^']*)','([^']*)'\)");
            bool named = (el.Id ?? "").Contains(command) || el.TextContent.Trim() == command;
            if (m.Success && (m.Groups[2].Value.Contains(command) || named))
                return await Post(fields, target: m.Groups[1].Value, argument: m.Groups[2].Value);
            // Plain submit inputs post back through their name instead of __doPostBack.
            if (el is IHtmlInputElement input && (input.Value == command || input.Name.EndsWith(command)))
                return await Post(fields, submit: input.Name);
        }
        throw new Xunit.Sdk.XunitException($"no {command} command in the row '{rowText}' of {gridId}");
    }

    /// <summary>The data rows of a grid (its header row left out).</summary>
    public List<IElement> GridRows(string gridId) =>
        Element(gridId)?.QuerySelectorAll("tr").Where(r => r.QuerySelector("td") != null).ToList() ?? new();

    /// <summary>
    /// Server IDs carry container prefixes, so the match is on the ID's tail, and the first match
    /// wins.
    /// </summary>
    public IElement Element(string id) => Doc.QuerySelector($"[id$='{id}']");

    /// <summary>The text of a control, or the value of an input.</summary>
    public string Text(string id)
    {
        var el = Element(id) ?? throw new Xunit.Sdk.XunitException($"no element {id} on {Url}");
        return el switch
        {
            IHtmlInputElement input => input.Value,
            IHtmlSelectElement select => (select.Options.FirstOrDefault(o => o.IsSelected) ?? select.Options.FirstOrDefault())?.Value,
            IHtmlTextAreaElement area => area.Value,
            _ => el.TextContent.Trim(),
        };
    }

    public List<string> Options(string id) =>
        (Element(id) as IHtmlSelectElement)?.Options.Select(o => o.Text).ToList() ?? new();

    /// <summary>The value of the drop-down option whose text starts with <paramref name="text"/>.</summary>
    public string OptionValue(string id, string text) =>
        ((IHtmlSelectElement)Element(id)).Options.First(o => o.Text.StartsWith(text)).Value;

    /// <summary>The messages that the page's startup scripts pass to alert().</summary>
    public List<string> Alerts => Regex.Matches(Html, @"alert\('((?:[^'\\]|\\.)*)'\)").Select(m => Regex.Unescape(m.Groups[1].Value)).ToList();

    /// <summary>The URLs that the page's startup scripts open with window.open.</summary>
    public List<string> Opened => Regex.Matches(Html, @"window\.open\('([^']*)'").Select(m => m.Groups[1].Value).ToList();

    async Task<WebForm> Load(HttpResponseMessage response)
    {
        // After followed redirects this is the final page's URL.
        Url = response.RequestMessage.RequestUri.ToString();
        Html = await response.Content.ReadAsStringAsync();
        // The body is read first so that a failed status shows the page in the message.
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} from {Url}:\n{Html}");
        Doc = new HtmlParser().ParseDocument(Html);
        return this;
    }

    /// <summary>
    /// For example, ctl00$MainContent$txtName matches txtName, but ctl00$MainContent$xtxtName does
    /// not.
    /// </summary>
    static bool NameMatches(string name, string id) => name == id || name.EndsWith("$" + id);

    string FieldName(string id) =>
        Doc.QuerySelectorAll("[name]").Select(e => e.GetAttribute("name")).FirstOrDefault(n => NameMatches(n, id)) ?? id;

    /// <summary>A name no earlier run has used, for records that must not collide.</summary>
    public static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Runs a statement straight on the database behind the stand-in (test set-up and checks only).</summary>
    public static object Sql(string sql, params (string, object)[] args)
    {
        using var con = new NpgsqlConnection(Db);
        con.Open();
        using var cmd = new NpgsqlCommand(sql, con);
        foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value);
        // Returns the first column of the first row, or null when there are no rows.
        return cmd.ExecuteScalar();
    }
}
