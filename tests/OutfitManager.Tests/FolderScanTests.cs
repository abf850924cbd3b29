/*
 * Exercises the outfit folder scan and the screenshot monitor against folders under the test's own
 * temporary root. The scan test runs one scanner three times over the same tree and the same
 * outfit collection, so each pass sees the outfits the earlier pass added. The monitor test starts
 * monitoring twice on one folder and expects a single new file to be reported once.
 */
using System.Collections.ObjectModel;
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class FolderScanTests : TempDataTest
{
    [Fact]
    public async Task Scan_ImportsNewFilesOnce_SkipsKnownOnes_AndCountsLaterWritesAsModified()
    {
        await StartDatabaseAsync();
        var folder = Path.Combine(Root, "Outfits");
        Directory.CreateDirectory(Path.Combine(folder, "Summer"));
        var known = Path.Combine(folder, "Gown.avatar");
        var fresh = Path.Combine(folder, "Summer", "Bikini.avatar");
        // Both files get a write time of now minus two hours, which is before lastScan (now minus
        // one hour), so neither counts as modified on the first two passes.
        var lastScan = DateTime.Now.AddHours(-1);
        foreach (var file in new[] { known, fresh })
        {
            File.WriteAllText(file, "avatar data");
            File.SetLastWriteTime(file, lastScan.AddHours(-1));
        }
        // A non-.avatar file in the scanned folder, which is why TotalFilesFound is expected to be
        // 2 and not 3.
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an outfit");
        // Gown is already known by its file path, so the scan should skip it; only Bikini, found
        // in the Summer subfolder, should be imported.
        var outfits = new ObservableCollection<Outfit> { new() { Name = "Gown", AvatarFilePath = known } };
        var scanner = new FolderScanService();

        var first = scanner.ScanFolderForAvatarFiles(folder, outfits, lastScan);
        Assert.Equal((2, 1, 0, true), (first.TotalFilesFound, first.NewFilesImported, first.ModifiedFilesUpdated, first.HasChanges));
        Assert.Equal([known], first.SkippedFiles);
        var imported = Assert.Single(first.NewOutfits);
        Assert.Equal(("Bikini", fresh, "Party"), (imported.Name, imported.AvatarFilePath, imported.CategoryName)); // first category
        // The scanner is expected to add the imported outfit to the collection passed in, so the
        // second pass finds Bikini already known and reports no changes.
        Assert.Equal(2, outfits.Count);

        var second = scanner.ScanFolderForAvatarFiles(folder, outfits, lastScan);
        Assert.Equal((0, 0, false), (second.NewFilesImported, second.ModifiedFilesUpdated, second.HasChanges));
        Assert.Equal(2, outfits.Count);

        // A write time of now is later than lastScan, so the third pass counts Gown as modified,
        // while Bikini is now known and unchanged and is skipped.
        File.SetLastWriteTime(known, DateTime.Now);
        var third = scanner.ScanFolderForAvatarFiles(folder, outfits, lastScan);
        Assert.Equal((0, 1, true), (third.NewFilesImported, third.ModifiedFilesUpdated, third.HasChanges));
        Assert.Equal([known], third.UpdatedFiles);
        Assert.Equal([fresh], third.SkippedFiles);
    }

    [Fact]
    public async Task ScreenshotMonitor_StartedAgain_ReportsEachScreenshotOnce()
    {
        var folder = Path.Combine(Root, "Screenshots");
        Directory.CreateDirectory(folder);
        var detected = new System.Collections.Concurrent.ConcurrentBag<string>();
        using var monitor = new ScreenshotMonitorService();
        monitor.ScreenshotDetected += (_, path) => detected.Add(path);
        monitor.StartMonitoring(folder);
        monitor.StartMonitoring(folder); // e.g. after the folder setting changed

        // Waits so the watcher is running before the file appears, then waits long enough for it
        // to be reported; a duplicate report from the second start would make the bag hold two
        // entries.
        await Task.Delay(100);
        var shot = Path.Combine(folder, "shot.png");
        File.WriteAllBytes(shot, [1, 2, 3]);
        await Task.Delay(2000);
        Assert.Equal([shot], detected);
    }
}
