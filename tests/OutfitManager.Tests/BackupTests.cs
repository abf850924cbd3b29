/*
 * Tests BackupService against the temporary database that the TempDataTest base prepares. The
 * tests cover four things: a manual backup is listed and restoring it brings back the old rows; an
 * automatic backup leaves five automatic files; deleting a backup that was checked leaves no open
 * handle; and FlushDatabase writes pending changes into the main file. Each test first fills the
 * database, because a file under the size check is not backed up.
 */
using Microsoft.Data.Sqlite;
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class BackupTests : TempDataTest
{
    private string BackupFolder => Path.Combine(AppFolder, "Backups");

    /// <summary>A database with an avatar and enough data to pass the backup check (50 KB or more).</summary>
    private static async Task<(DatabaseService, Avatar)> StartFilledDatabaseAsync()
    {
        var db = await StartDatabaseAsync();
        var avatar = new Avatar { Name = "Keep me" };
        await db.AddAvatarAsync(avatar);
        // The 80,000-character screenshot string carries the file over the size threshold; the
        // avatar and names alone would not.
        await db.AddOutfitForAvatarAsync(avatar.Id, new Outfit { Name = "Shot", AvatarFilePath = "/o/shot.avatar", ScreenshotBase64 = new string('A', 80_000) });
        return (db, avatar);
    }

    [Fact]
    public async Task ManualBackup_IsListed_AndRestoreBringsItsDataBack()
    {
        var (db, avatar) = await StartFilledDatabaseAsync();
        var service = new BackupService(new Settings());

        // The settings page names a manual backup after the current time.
        Assert.True(await service.CreateManualBackupAsync(DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));
        var backup = Assert.Single(service.GetAllBackupsFast());
        Assert.Equal(BackupType.Manual, backup.Type);
        Assert.StartsWith(BackupFolder, backup.FilePath);

        // After the backup, the kept avatar is deleted and another one is added, so the restore
        // must both bring rows back and remove rows.
        await db.DeleteAvatarAsync(avatar.Id);
        await db.AddAvatarAsync(new Avatar { Name = "Added later" });

        Assert.True(await service.RestoreBackupAsync(backup.FilePath));
        // Clearing the pools makes the next DatabaseService open new connections to the restored
        // file, as after the restart.
        SqliteConnection.ClearAllPools(); // the app restarts after a restore
        var restored = Assert.Single(await new DatabaseService().GetAvatarsAsync());
        Assert.Equal("Keep me", restored.Name);
        Assert.Equal("Shot", Assert.Single(restored.Outfits).Name);
    }

    [Fact]
    public async Task AutoBackup_KeepsTheNewestFive_AndSetsTheOthersAside()
    {
        await StartFilledDatabaseAsync();
        var service = new BackupService(new Settings());
        // Six older automatic names for days 1 to 6; the zero-padded timestamps make their order
        // by name the same as their date order.
        var older = Enumerable.Range(1, 6).Select(day => $"backup_auto_2024-01-0{day}_10-00-00.db").ToList();
        foreach (var name in older)
            File.WriteAllText(Path.Combine(BackupFolder, name), "older automatic backup");

        // Six old files plus the new one make seven. The two oldest (days 1 and 2) are renamed to
        // .deleted, and days 3 to 6 stay beside the new file, five in all.
        Assert.True(await service.CreateAutoBackupAsync());

        var listed = service.GetAllBackupsFast();
        Assert.All(listed, b => Assert.Equal(BackupType.Auto, b.Type));
        var names = listed.Select(b => b.FileName).ToList();
        Assert.Equal(5, names.Count);
        // The list is newest first, and the new backup's name carries the current year.
        Assert.StartsWith("backup_auto_" + DateTime.Now.Year, names[0]);
        // The remaining old backups follow in descending order: days 6, 5, 4, 3.
        Assert.Equal(older.Skip(2).Reverse(), names.Skip(1));
        // The set-aside files keep their names with .deleted appended, and they are sorted here so
        // days 1 and 2 compare in order.
        Assert.Equal(older.Take(2).Select(n => n + ".deleted"),
            Directory.GetFiles(BackupFolder, "*.deleted").Select(Path.GetFileName).Order());
    }

    [Fact]
    public async Task DeleteBackup_AfterTheListCheckedIt_LeavesTheFileOpenNowhere()
    {
        await StartFilledDatabaseAsync();
        var service = new BackupService(new Settings());
        Assert.True(await service.CreateManualBackupAsync("to delete"));
        // GetAllBackups opens each file to set IsValid, unlike GetAllBackupsFast; that open is the
        // handle this test looks for afterwards.
        var backup = Assert.Single(service.GetAllBackups()); // the check opens the file
        Assert.True(backup.IsValid);

        service.DeleteBackup(backup.FilePath);

        Assert.False(File.Exists(backup.FilePath));
        // An open handle keeps Windows from deleting the file; on Linux the process's open files show it.
        var open = new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Select(fd => fd.LinkTarget ?? "");
        // Each entry under /proc/self/fd links to a file this process holds open, and an entry
        // without a link target counts as an empty string. StartsWith also matches SQLite side
        // files named after the backup, such as a -wal file.
        Assert.DoesNotContain(open, target => target.StartsWith(backup.FilePath));
    }

    [Fact]
    public async Task FlushDatabase_LeavesTheLatestChangesInTheFileAlone_ForExportImportAndClear()
    {
        var (db, _) = await StartFilledDatabaseAsync();
        await db.AddAvatarAsync(new Avatar { Name = "Just added" });

        // Called while the database is still open through db, with the latest avatar not yet
        // checkpointed.
        BackupService.FlushDatabase();

        // No -wal file left means the write-ahead log has been written into the main file and
        // removed.
        Assert.False(File.Exists(DbPath + "-wal"));
        var export = Path.Combine(Root, "export.db");
        // A plain file copy sees only what is in the main file, so the copy must already hold the
        // avatar just added.
        File.Copy(DbPath, export);
        // Pooling=False closes the connection when it is disposed instead of keeping it in a pool
        // holding the copied file.
        using var connection = new SqliteConnection($"Data Source={export};Pooling=False");
        connection.Open();
        using var command = new SqliteCommand("SELECT Name FROM Avatars ORDER BY Name", connection);
        using var reader = command.ExecuteReader();
        var names = new List<string>();
        while (reader.Read()) names.Add(reader.GetString(0));
        // Both avatars are read from the copy, ordered by name.
        Assert.Equal(new[] { "Just added", "Keep me" }, names);
    }
}
