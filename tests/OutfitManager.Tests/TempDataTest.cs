using Microsoft.Data.Sqlite;
using OutfitManager.Services;
using Xunit;

// Every test points XDG_CONFIG_HOME (ApplicationData on Linux) at its own folder, so none may overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutfitManager.Tests;

/// <summary>
/// Gives each test a fresh, empty ApplicationData folder and removes it afterwards.
/// </summary>
public abstract class TempDataTest : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "omtests_" + Guid.NewGuid().ToString("N"));

    protected TempDataTest()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }

    protected string AppFolder => Path.Combine(Root, "3DXOutfitManager");
    protected string DataFolder => Path.Combine(AppFolder, "Data");
    protected string DbPath => Path.Combine(DataFolder, "outfitmanager.db");

    /// <summary>Starts the database the way the app does on first start.</summary>
    protected static async Task<DatabaseService> StartDatabaseAsync()
    {
        var manager = new DatabaseManager();
        Assert.True(await manager.InitializeDatabaseAsync());
        return manager.GetDatabaseService();
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
