/*
 * Drives the backup page through a logged-in web session and checks the archive on disk under the
 * folder that stands for drive D:, reading it back with pg_restore to find the party saved just
 * before each backup. Another test moves the SQLBackup folder away during the post to get the
 * device error, and the last checks that the page sends an anonymous visitor to login.
 */
namespace RiceMillManagement.Tests;

public class BackupTests
{
    /// <summary>The folder that stands for drive D: (scripts/start.sh sets it to the repo's .run/backup); the repo
    /// root is found above the build output, or (when that is built elsewhere) above this source file.</summary>
    static string DriveD([System.Runtime.CompilerServices.CallerFilePath] string source = "")
    {
        // Tries the build output first, then the folder of this source file, walking each up to
        // the filesystem root; the first ancestor holding scripts/start.sh is taken as the repo
        // root.
        foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "scripts", "start.sh")))
                    return Path.Combine(dir.FullName, ".run", "backup", "D");
        throw new DirectoryNotFoundException("no scripts/start.sh above " + AppContext.BaseDirectory);
    }

    /// <summary>The backup archive (pg_dump's custom format) read back as SQL with pg_restore.</summary>
    static string Restored(string file)
    {
        // With -f - pg_restore writes the restored SQL to standard output, so the party names
        // stored as data can be searched as plain text.
        using var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pg_restore", ["-f", "-", file]) { RedirectStandardOutput = true });
        string sql = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return sql;
    }

    static async Task<string> SaveParty(WebForm web)
    {
        string party = WebForm.Unique("Backup Party");
        await web.Get("PartyMaster.aspx");
        await web.Post(new() { ["txtPartyName"] = party }, submit: "btnSave");
        return party;
    }

    static async Task Backup(WebForm web)
    {
        await web.Get("Backup.aspx");
        await web.Post(submit: "btnBackup");
    }

    [Fact]
    public async Task BackupDumpsTheDatabaseAndASecondOneReplacesIt()
    {
        string file = Path.Combine(DriveD(), "SQLBackup", "LorroVikDB.bak");
        var web = await WebForm.LoggedIn();
        string first = await SaveParty(web);
        await Backup(web);
        Assert.Equal("Database Backup Updated Successfully.", web.Text("lblMsg"));
        Assert.Contains(first, Restored(file));
        // Kept so the second backup can be shown to have rewritten the same file.
        var written = File.GetLastWriteTimeUtc(file);

        string second = await SaveParty(web);
        await Backup(web);
        Assert.Equal("Database Backup Updated Successfully.", web.Text("lblMsg"));
        Assert.Contains(second, Restored(file));
        Assert.True(File.GetLastWriteTimeUtc(file) > written);
    }

    [Fact]
    public async Task MissingBackupFolderShowsTheErrorInRed()
    {
        string folder = Path.Combine(DriveD(), "SQLBackup"), away = folder + ".away";
        var web = await WebForm.LoggedIn();
        await web.Get("Backup.aspx");
        // Moved only after the page has loaded, so just the backup post finds the directory gone;
        // the finally block puts it back even if the post throws, for the tests that follow.
        Directory.Move(folder, away);
        try { await web.Post(submit: "btnBackup"); }
        finally { Directory.Move(away, folder); }
        // Program.Backup throws error 3201 with this text when the target file's directory does
        // not exist.
        Assert.StartsWith("Cannot open backup device", web.Text("lblMsg"));
        Assert.Contains("color:Red", web.Element("lblMsg").GetAttribute("style"));
    }

    [Fact]
    public async Task BackupPageNeedsLogin()
    {
        var web = new WebForm();
        await web.Get("Backup.aspx");
        Assert.EndsWith("Login.aspx", web.Url);
    }
}
