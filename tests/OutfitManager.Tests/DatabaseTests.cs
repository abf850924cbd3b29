/*
 * Tests DatabaseManager and DatabaseService on a temporary SQLite file from the TempDataTest base.
 * The tests cover a first start that creates the schema and seeds the seven default categories.
 * They cover an upgrade of a database in an older table layout, whose rows must survive. They
 * cover outfits staying with their avatar through updates and going with it on delete, the
 * settings table staying at one row, and category add, rename and delete. Calling
 * StartDatabaseAsync again over the same file acts as a restart of the program.
 */
using Microsoft.Data.Sqlite;
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class DatabaseTests : TempDataTest
{
    /// <summary>
    /// Category has no value equality, so categories are reduced to tuples for comparison. The
    /// comparison runs in sequence, so order matters as well.
    /// </summary>
    private static IEnumerable<(Guid, string, string, string, int)> Shape(IEnumerable<Category> categories) =>
        categories.Select(c => (c.Id, c.Name, c.Color, c.Icon, c.SortOrder));

    [Fact]
    public async Task FirstStart_CreatesDatabaseThatStoresEverythingWithDefaultCategories()
    {
        var manager = new DatabaseManager();
        // No database file exists yet in the temporary folder.
        Assert.False(manager.IsDatabaseInitialized());
        Assert.True(await manager.InitializeDatabaseAsync());
        var db = manager.GetDatabaseService();

        var avatar = new Avatar { Name = "Mia" };
        await db.AddAvatarAsync(avatar);
        // The outfit is added through the avatar's Id; GetAvatarsAsync then attaches it to that
        // avatar.
        await db.AddOutfitForAvatarAsync(avatar.Id, new Outfit { Name = "Red dress", AvatarFilePath = "/o/red.avatar" });
        await db.AddRoomAsync(new Room { Name = "Loft", WorldFilePath = "/r/loft.world" });
        await db.AddEventAsync(new Event { Name = "Club night", EventDate = new DateTime(2025, 3, 1), StartTime = new TimeSpan(21, 0, 0) });
        // The model exposes no settings key, and this first update creates the one row.
        await db.UpdateSettingsAsync(new Settings { DefaultAvatarFolder = "/o" });

        Assert.Equal("Red dress", Assert.Single(Assert.Single(await db.GetAvatarsAsync()).Outfits).Name);
        Assert.Equal("Loft", Assert.Single(await db.GetRoomsAsync()).Name);
        var ev = Assert.Single(await db.GetEventsAsync());
        // StartTime is nullable; the ! asserts that the stored value came back.
        Assert.Equal(("Club night", new TimeSpan(21, 0, 0)), (ev.Name, ev.StartTime!.Value));
        Assert.Equal("/o", (await db.GetSettingsAsync())!.DefaultAvatarFolder);
        // A new database holds exactly the defaults: the same Ids, names, colours, icons and
        // order.
        Assert.Equal(Shape(Category.GetDefaultCategories()), Shape(await db.GetAllCategoriesAsync()));
    }

    [Fact]
    public async Task OlderDatabase_IsUpgradedByInitializeAndKeepsItsRows()
    {
        // Only the data folder is created; opening the connection creates the database file
        // itself.
        Directory.CreateDirectory(DataFolder);
        var avatarId = Guid.NewGuid();
        var outfitId = Guid.NewGuid();
        // Same shapes as the EF model creates, less the columns added later; EF stores Guids as upper-case text.
        using (var connection = new SqliteConnection($"Data Source={DbPath}"))
        {
            connection.Open();
            using var cmd = connection.CreateCommand();
            // The tables lack columns added later: the events' recurrence fields, the outfits'
            // category id and name, and the whole Categories table. Initializing over this file
            // must add them all.
            cmd.CommandText = $"""
                CREATE TABLE "Avatars" ("Id" TEXT NOT NULL CONSTRAINT "PK_Avatars" PRIMARY KEY, "Name" TEXT NOT NULL, "Color" TEXT NOT NULL,
                    "Gender" INTEGER NOT NULL, "OutfitFolderPath" TEXT NOT NULL, "AvatarImagePath" TEXT NOT NULL, "AvatarFilePath" TEXT NOT NULL);
                CREATE TABLE "Outfits" ("Id" TEXT NOT NULL CONSTRAINT "PK_Outfits" PRIMARY KEY, "Name" TEXT NOT NULL, "Category" INTEGER NOT NULL,
                    "Tags" TEXT NOT NULL, "ScreenshotBase64" TEXT NOT NULL, "IsFavorite" INTEGER NOT NULL, "AvatarFilePath" TEXT NOT NULL,
                    "Rating" INTEGER NOT NULL, "DateAdded" TEXT NOT NULL, "AvatarId" TEXT NULL,
                    CONSTRAINT "FK_Outfits_Avatars_AvatarId" FOREIGN KEY ("AvatarId") REFERENCES "Avatars" ("Id") ON DELETE CASCADE);
                CREATE INDEX "IX_Outfits_AvatarId" ON "Outfits" ("AvatarId");
                CREATE TABLE "Rooms" ("Id" TEXT NOT NULL CONSTRAINT "PK_Rooms" PRIMARY KEY, "Name" TEXT NOT NULL, "Category" INTEGER NOT NULL,
                    "Tags" TEXT NOT NULL, "ScreenshotBase64" TEXT NOT NULL, "IsFavorite" INTEGER NOT NULL, "WorldFilePath" TEXT NOT NULL, "DateAdded" TEXT NOT NULL);
                CREATE TABLE "Events" ("Id" TEXT NOT NULL CONSTRAINT "PK_Events" PRIMARY KEY, "Name" TEXT NOT NULL, "EventDate" TEXT NOT NULL,
                    "EventType" INTEGER NOT NULL, "AssignedOutfitId" TEXT NULL, "AssignedRoomId" TEXT NULL, "Notes" TEXT NOT NULL,
                    "Location" TEXT NOT NULL, "StartTime" TEXT NULL, "EndTime" TEXT NULL, "IsAllDay" INTEGER NOT NULL);
                CREATE TABLE "OutfitVersions" ("Id" TEXT NOT NULL CONSTRAINT "PK_OutfitVersions" PRIMARY KEY, "MainOutfitId" TEXT NOT NULL,
                    "VersionOutfitId" TEXT NOT NULL, "VersionIndex" INTEGER NOT NULL, "CreatedAt" TEXT NOT NULL);
                CREATE TABLE "RoomVersions" ("Id" TEXT NOT NULL CONSTRAINT "PK_RoomVersions" PRIMARY KEY, "MainRoomId" TEXT NOT NULL,
                    "VersionRoomId" TEXT NOT NULL, "VersionIndex" INTEGER NOT NULL, "CreatedAt" TEXT NOT NULL);
                CREATE TABLE "Settings" ("Id" INTEGER NOT NULL CONSTRAINT "PK_Settings" PRIMARY KEY AUTOINCREMENT, "DefaultAvatarFolder" TEXT NOT NULL,
                    "AutoScanOnStartup" INTEGER NOT NULL, "DefaultRoomFolder" TEXT NOT NULL, "AutoScanRoomsOnStartup" INTEGER NOT NULL,
                    "DevelopmentMode" INTEGER NOT NULL, "ConfirmDelete" INTEGER NOT NULL, "ConfirmRename" INTEGER NOT NULL,
                    "ShowVersionsInMainView" INTEGER NOT NULL, "LastScanTime" TEXT NOT NULL, "LastUsedAvatarId" TEXT NULL, "CurrentMode" INTEGER NOT NULL,
                    "EnableUISounds" INTEGER NOT NULL, "SoundVolume" REAL NOT NULL, "EnableNotificationSounds" INTEGER NOT NULL,
                    "EnableNotifications" INTEGER NOT NULL, "NotificationTiming" TEXT NOT NULL, "Use12HourClock" INTEGER NOT NULL,
                    "AutoBackupEnabled" INTEGER NOT NULL, "BackupLocation" TEXT NOT NULL);
                INSERT INTO Avatars VALUES ('{avatarId.ToString().ToUpperInvariant()}', 'Old Mia', '#FF6B9D', 0, '', '', '');
                INSERT INTO Outfits VALUES ('{outfitId.ToString().ToUpperInvariant()}', 'Old gown', 2, 'red', '', 1, '/o/gown.avatar', 4,
                    '2024-05-01 10:00:00', '{avatarId.ToString().ToUpperInvariant()}');
                INSERT INTO Rooms VALUES ('{Guid.NewGuid().ToString().ToUpperInvariant()}', 'Old loft', 0, '', '', 0, '/r/loft.world', '2024-05-01 10:00:00');
                INSERT INTO Events VALUES ('{Guid.NewGuid().ToString().ToUpperInvariant()}', 'Old party', '2024-06-01 00:00:00', 0, NULL, NULL, '', '', NULL, NULL, 1);
                INSERT INTO Settings (DefaultAvatarFolder, AutoScanOnStartup, DefaultRoomFolder, AutoScanRoomsOnStartup, DevelopmentMode, ConfirmDelete,
                    ConfirmRename, ShowVersionsInMainView, LastScanTime, CurrentMode, EnableUISounds, SoundVolume, EnableNotificationSounds,
                    EnableNotifications, NotificationTiming, Use12HourClock, AutoBackupEnabled, BackupLocation)
                    VALUES ('/old', 0, '', 0, 0, 1, 1, 0, '0001-01-01 00:00:00', 0, 1, 0.7, 1, 1, 'ThirtyMinutes', 0, 0, '');
                """;
            // One command runs all the statements in order.
            cmd.ExecuteNonQuery();
        }
        // Drops pooled connections, so the database code opens the file fresh and sees the schema
        // written above.
        SqliteConnection.ClearAllPools();

        // Initializing over the existing file is the upgrade under test.
        var db = await StartDatabaseAsync();

        var avatar = Assert.Single(await db.GetAvatarsAsync());
        Assert.Equal("Old Mia", avatar.Name);
        var outfit = Assert.Single(avatar.Outfits);
        // An Id read back from upper-case text equals the original Guid, and the rating of 4
        // survives the upgrade.
        Assert.Equal((outfitId, "Old gown", 4), (outfit.Id, outfit.Name, outfit.Rating));
        Assert.Equal("Old loft", Assert.Single(await db.GetRoomsAsync()).Name);
        var old = Assert.Single(await db.GetEventsAsync());
        // Old event rows get defaults for the added columns: not recurring, not a template,
        // interval 1.
        Assert.Equal(("Old party", false, false, 1), (old.Name, old.IsRecurring, old.IsTemplate, old.RecurrenceInterval));
        var settings = (await db.GetSettingsAsync())!;
        // The text 'ThirtyMinutes' reads back as the enum value through the string conversion.
        Assert.Equal(("/old", NotificationTiming.ThirtyMinutes), (settings.DefaultAvatarFolder, settings.NotificationTiming));
        // The Categories table did not exist before, so the upgrade creates it and seeds the
        // defaults.
        Assert.Equal(Shape(Category.GetDefaultCategories()), Shape(await db.GetAllCategoriesAsync()));

        // The added columns take new data.
        var template = new Event { Name = "Yoga", IsRecurring = true, IsTemplate = true, RecurrenceType = RecurrenceType.BiWeekly, RecurrenceInterval = 2 };
        // Writing to the added event and outfit columns shows that they exist after the upgrade.
        await db.AddEventAsync(template);
        outfit.CategoryId = Category.GetDefaultCategories()[0].Id;
        outfit.CategoryName = "Party";
        await db.UpdateOutfitAsync(outfit);
        var stored = (await db.GetEventsAsync()).Single(e => e.Id == template.Id);
        Assert.Equal((true, true, RecurrenceType.BiWeekly, 2), (stored.IsRecurring, stored.IsTemplate, stored.RecurrenceType, stored.RecurrenceInterval));
        // Read back by Id after the update, so the stored CategoryName must be the new one.
        Assert.Equal("Party", (await db.GetOutfitAsync(outfitId))!.CategoryName);
    }

    [Fact]
    public async Task Outfits_StayWithTheirAvatarThroughUpdates_AndGoWithIt()
    {
        var db = await StartDatabaseAsync();
        var first = new Avatar { Name = "First" };
        var second = new Avatar { Name = "Second" };
        await db.AddAvatarAsync(first);
        await db.AddAvatarAsync(second);
        // Only the second avatar gets an outfit, so any outfit appearing under the first avatar
        // would reveal a wrong link.
        await db.AddOutfitForAvatarAsync(second.Id, new Outfit { Name = "Beach", AvatarFilePath = "/o/beach.avatar" });

        // Edited as the app does: the outfit comes from the loaded avatar.
        var outfit = (await db.GetAvatarsAsync()).Single(a => a.Id == second.Id).Outfits.Single();
        outfit.Name = "Beach day";
        outfit.IsFavorite = true;
        // The Outfit object has no AvatarId property, yet the update must keep the outfit linked
        // to its avatar.
        await db.UpdateOutfitAsync(outfit);

        var avatars = await db.GetAvatarsAsync();
        // The first avatar still has no outfits, so the update did not move the outfit to another
        // avatar.
        Assert.Empty(avatars.Single(a => a.Id == first.Id).Outfits);
        var stored = Assert.Single(avatars.Single(a => a.Id == second.Id).Outfits);
        Assert.Equal(("Beach day", true), (stored.Name, stored.IsFavorite));

        // Deleting the avatar takes its outfits with it, while the other avatar remains.
        await db.DeleteAvatarAsync(second.Id);
        Assert.Equal(first.Id, Assert.Single(await db.GetAvatarsAsync()).Id);
        // GetOutfitsAsync lists outfits across all avatars, so an empty result means the outfit
        // row itself is gone.
        Assert.Empty(await db.GetOutfitsAsync());
    }

    [Fact]
    public async Task Settings_RoundTrip_SecondUpdateReplacesTheRow()
    {
        var db = await StartDatabaseAsync();
        var avatarId = Guid.NewGuid();
        // Values of several column kinds: text, an enum stored as text, a bool, a double, a
        // nullable Guid, the mode enum, and a DateTime to the second.
        var settings = new Settings
        {
            DefaultAvatarFolder = "/avatars", NotificationTiming = NotificationTiming.FifteenMinutes, Use12HourClock = true,
            SoundVolume = 0.25, LastUsedAvatarId = avatarId, CurrentMode = AppMode.Rooms, LastScanTime = new DateTime(2025, 1, 2, 3, 4, 5),
        };
        await db.UpdateSettingsAsync(settings);
        var loaded = (await db.GetSettingsAsync())!;
        Assert.Equal(("/avatars", NotificationTiming.FifteenMinutes, true, 0.25, avatarId, AppMode.Rooms, new DateTime(2025, 1, 2, 3, 4, 5)),
            (loaded.DefaultAvatarFolder, loaded.NotificationTiming, loaded.Use12HourClock, loaded.SoundVolume, loaded.LastUsedAvatarId!.Value,
             loaded.CurrentMode, loaded.LastScanTime));

        // The app saves the same settings object again after each change.
        settings.NotificationTiming = NotificationTiming.ThirtyMinutes;
        settings.DefaultAvatarFolder = "/other";
        // The same object is saved a second time; this must change the one row, not add a second
        // one.
        await db.UpdateSettingsAsync(settings);
        loaded = (await db.GetSettingsAsync())!;
        Assert.Equal(("/other", NotificationTiming.ThirtyMinutes), (loaded.DefaultAvatarFolder, loaded.NotificationTiming));
        using var connection = new SqliteConnection($"Data Source={DbPath}");
        connection.Open();
        using var count = connection.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM Settings";
        // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long and the 1L.
        Assert.Equal(1L, (long)count.ExecuteScalar()!);
    }

    [Fact]
    public async Task Categories_AddRenameDelete()
    {
        var db = await StartDatabaseAsync();
        // SortOrder 7 follows the defaults' 0 to 6.
        var gothic = new Category { Name = "Gothic", Color = "#000000", Icon = "🦇", SortOrder = 7 };
        await db.AddCategoryAsync(gothic);
        // Last() relies on GetAllCategoriesAsync returning the list in SortOrder order.
        Assert.Equal("Gothic", (await db.GetAllCategoriesAsync()).Last().Name);

        // A default category in use, as a folder scan assigns it, is renamed from the loaded list.
        var avatar = new Avatar { Name = "Mia" };
        await db.AddAvatarAsync(avatar);
        var party = (await db.GetAllCategoriesAsync()).First(c => c.Name == "Party");
        // The outfit stores both the category's Id and a copy of its name.
        await db.AddOutfitForAvatarAsync(avatar.Id, new Outfit { Name = "Disco", AvatarFilePath = "/o/disco.avatar", CategoryId = party.Id, CategoryName = party.Name });
        party.Name = "Celebration";
        // The renamed default is updated in place; for this rename the call returns 1.
        Assert.Equal(1, await db.UpdateCategoryAsync(party));
        Assert.Contains(await db.GetAllCategoriesAsync(), c => c.Id == party.Id && c.Name == "Celebration");
        // The rename also reaches the category name copied into the outfit that uses the category.
        Assert.Equal("Celebration", Assert.Single(await db.GetOutfitsAsync()).CategoryName);

        // A deleted default does not come back on the next start.
        var casual = (await db.GetAllCategoriesAsync()).First(c => c.Name == "Casual");
        await db.DeleteCategoryAsync(casual.Id);
        await db.DeleteCategoryAsync(gothic.Id);
        // Starting again over the same file runs initialization once more, which must not seed the
        // deleted default again.
        db = await StartDatabaseAsync();
        var names = (await db.GetAllCategoriesAsync()).Select(c => c.Name).ToList();
        Assert.DoesNotContain("Casual", names);
        Assert.DoesNotContain("Gothic", names);
        // Seven defaults minus Casual leave six; Gothic was added and deleted again, so it does
        // not count.
        Assert.Equal(6, names.Count);
    }
}
