/*
 * Covers the JSON storage: the split avatars, rooms and events files, the legacy appdata.json
 * written by DataManager, and the settings file. Round trips compare data through AssertSameData.
 * The failure tests truncate a file or put a directory where a file should be. They expect a
 * JsonException or UnauthorizedAccessException to reach the caller instead of empty or partial
 * data. A legacy split that fails partway is expected to succeed on the next load.
 */
using System.Text.Json;
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class JsonStorageTests : TempDataTest
{
    /// <summary>
    /// Uses non-default values (Male, Elegant, rating 5, BiWeekly, Rooms mode), so a field lost on
    /// save shows up as a mismatch instead of an equal default.
    /// </summary>
    private static AppData SampleData()
    {
        var avatar = new Avatar { Name = "Split Mia", Gender = Gender.Male, OutfitFolderPath = "/o" };
        avatar.Outfits.Add(new Outfit { Name = "Gown", AvatarFilePath = "/o/gown.avatar", Category = OutfitCategory.Elegant, Rating = 5, Tags = "red" });
        return new AppData
        {
            Avatars = [avatar],
            Rooms = [new Room { Name = "Loft", WorldFilePath = "/r/loft.world", Category = RoomCategory.Club }],
            Events = [new Event { Name = "Club", EventDate = new DateTime(2025, 3, 7), StartTime = new TimeSpan(21, 30, 0), IsAllDay = false,
                IsRecurring = true, IsTemplate = true, RecurrenceType = RecurrenceType.BiWeekly }],
            LastUsedAvatarId = avatar.Id,
            LastUsedMode = AppMode.Rooms,
        };
    }

    /// <summary>
    /// The avatar is matched by Id as well as by value, while rooms and events are matched by value
    /// only.
    /// </summary>
    private static void AssertSameData(AppData expected, AppData actual)
    {
        var avatar = Assert.Single(actual.Avatars);
        Assert.Equal((expected.Avatars[0].Id, "Split Mia", Gender.Male, "/o"), (avatar.Id, avatar.Name, avatar.Gender, avatar.OutfitFolderPath));
        var outfit = Assert.Single(avatar.Outfits);
        Assert.Equal(("Gown", OutfitCategory.Elegant, 5, "red"), (outfit.Name, outfit.Category, outfit.Rating, outfit.Tags));
        var room = Assert.Single(actual.Rooms);
        Assert.Equal(("Loft", RoomCategory.Club), (room.Name, room.Category));
        var ev = Assert.Single(actual.Events);
        // StartTime and RecurrenceType are nullable, so .Value throws if either comes back empty.
        Assert.Equal(("Club", new DateTime(2025, 3, 7), new TimeSpan(21, 30, 0), false, true, RecurrenceType.BiWeekly),
            (ev.Name, ev.EventDate, ev.StartTime!.Value, ev.IsAllDay, ev.IsTemplate, ev.RecurrenceType!.Value));
        Assert.Equal(expected.LastUsedAvatarId, actual.LastUsedAvatarId);
        Assert.Equal(AppMode.Rooms, actual.LastUsedMode);
    }

    [Fact]
    public void SplitFiles_SaveThenLoad_GivesTheDataBack()
    {
        var data = SampleData();
        new SplitDataManager().SaveData(data);
        AssertSameData(data, new SplitDataManager().LoadData());
    }

    [Fact]
    public void LegacyAppData_IsSplitOnFirstLoad()
    {
        var data = SampleData();
        new DataManager().SaveData(data); // the old single-file format, one folder above Data
        var legacy = Path.Combine(AppFolder, "appdata.json");
        Assert.True(File.Exists(legacy));

        // The first load is expected to read the legacy file, write the three split files and
        // rename appdata.json to appdata.json.legacy.
        AssertSameData(data, new SplitDataManager().LoadData());
        Assert.False(File.Exists(legacy));
        Assert.True(File.Exists(legacy + ".legacy"));
        foreach (var file in new[] { "avatars.json", "rooms.json", "events.json" })
            Assert.True(File.Exists(Path.Combine(DataFolder, file)), file);
        // The legacy file is gone by now, so this second load shows the split files alone hold all
        // the data.
        AssertSameData(data, new SplitDataManager().LoadData());
    }

    [Theory]
    [InlineData("avatars.json")]
    [InlineData("rooms.json")]
    [InlineData("events.json")]
    public void CutShortSplitFile_IsReported_NotLoadedAsEmpty(string file)
    {
        new SplitDataManager().SaveData(SampleData());
        var path = Path.Combine(DataFolder, file);
        // Keeping only the first 20 characters cuts the JSON off mid-document; the theory repeats
        // this for each of the three split files.
        File.WriteAllText(path, File.ReadAllText(path)[..20]);

        Assert.ThrowsAny<JsonException>(() => new SplitDataManager().LoadData());
    }

    [Fact]
    public void LegacyAppData_CutShortOrNotWritable_IsReported()
    {
        new DataManager().SaveData(SampleData());
        var legacy = Path.Combine(AppFolder, "appdata.json");
        File.WriteAllText(legacy, File.ReadAllText(legacy)[..20]);
        Assert.ThrowsAny<JsonException>(() => new DataManager().LoadData());

        File.Delete(legacy);
        Directory.CreateDirectory(legacy); // the file cannot be written
        // Saving onto a path that is a directory makes the file write throw
        // UnauthorizedAccessException, which must reach the caller.
        Assert.ThrowsAny<UnauthorizedAccessException>(() => new DataManager().SaveData(SampleData()));
    }

    [Fact]
    public void LegacyAppData_SplitFailingPartway_IsReported_AndDoneOnTheNextLoad()
    {
        var data = SampleData();
        new DataManager().SaveData(data);
        var rooms = Path.Combine(DataFolder, "rooms.json");
        Directory.CreateDirectory(rooms); // rooms.json cannot be written, after avatars.json was

        // avatars.json has been written, but rooms.json cannot be, so the split stops partway and
        // throws.
        Assert.ThrowsAny<UnauthorizedAccessException>(() => new SplitDataManager().LoadData());
        Directory.Delete(rooms);
        // With the directory removed, the next load is expected to finish the split and return the
        // full data, so the failed attempt must leave the legacy file usable.
        AssertSameData(data, new SplitDataManager().LoadData());
    }

    [Fact]
    public void SavingSettings_KeepsTheLastUsedAvatarAndModeStoredInTheSameFile()
    {
        var split = new SplitDataManager();
        var avatarId = Guid.NewGuid();
        split.SaveLastUsedAvatarId(avatarId);
        split.SaveLastUsedMode(AppMode.Rooms);

        var service = new SettingsService();
        var settings = service.LoadSettings();
        settings.DefaultAvatarFolder = "/avatars";
        service.SaveSettings(settings);

        // Saving settings that were loaded after these two values were stored must not drop them,
        // since they live in the same file.
        Assert.Equal(((Guid?)avatarId, AppMode.Rooms), (split.LoadLastUsedAvatarId(), split.LoadLastUsedMode()));
        Assert.Equal("/avatars", new SettingsService().LoadSettings().DefaultAvatarFolder);
    }

    /// <summary>
    /// Every setting is set to a non-default value and read back through a new SettingsService, so
    /// nothing can come from the first instance.
    /// </summary>
    [Fact]
    public void Settings_SaveThenLoad()
    {
        var service = new SettingsService();
        var settings = service.LoadSettings();
        var avatarId = Guid.NewGuid();
        settings.DefaultAvatarFolder = "/avatars";
        settings.AutoScanOnStartup = true;
        settings.LastScanTime = new DateTime(2025, 1, 2, 3, 4, 5);
        settings.LastUsedAvatarId = avatarId;
        settings.CurrentMode = AppMode.Rooms;
        settings.NotificationTiming = NotificationTiming.FifteenMinutes;
        settings.Use12HourClock = true;
        settings.SoundVolume = 0.25;
        settings.BackupLocation = "/backups";
        service.SaveSettings(settings);

        var loaded = new SettingsService().LoadSettings();
        Assert.Equal(("/avatars", true, new DateTime(2025, 1, 2, 3, 4, 5), avatarId, AppMode.Rooms, NotificationTiming.FifteenMinutes, true, 0.25, "/backups"),
            (loaded.DefaultAvatarFolder, loaded.AutoScanOnStartup, loaded.LastScanTime, loaded.LastUsedAvatarId!.Value, loaded.CurrentMode,
             loaded.NotificationTiming, loaded.Use12HourClock, loaded.SoundVolume, loaded.BackupLocation));
    }
}
