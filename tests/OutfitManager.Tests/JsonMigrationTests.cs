/*
 * Checks that JSON-stored data reaches the SQLite database intact, once from the split files and
 * once from the legacy single file one folder above Data. Each test writes files into the
 * temporary data folder, runs the migration and reads everything back through DatabaseService.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class JsonMigrationTests : TempDataTest
{
    [Fact]
    public async Task SplitJsonFiles_AreMovedIntoTheDatabase_AndSetAsideAsMigrated()
    {
        var avatar = new Avatar { Name = "Json Mia", Gender = Gender.Female };
        var gown = new Outfit { Name = "Gown", AvatarFilePath = "/o/gown.avatar", Tags = "red, elegant" };
        avatar.Outfits.Add(gown);
        var room = new Room { Name = "Json loft", WorldFilePath = "/r/loft.world" };
        // The event points at the outfit and the room by Id, so the later assertion on it fails
        // unless the migration keeps the original Ids.
        var ev = new Event { Name = "Gala", EventDate = new DateTime(2025, 5, 1), AssignedOutfitId = gown.Id, AssignedRoomId = room.Id };
        // The split files as the JSON storage writes them.
        new SplitDataManager().SaveData(new AppData { Avatars = [avatar], Rooms = [room], Events = [ev], LastUsedAvatarId = avatar.Id });

        // The migration reports success with true, writing into the database file under the Data
        // folder.
        Assert.True(await new DatabaseMigrationService().MigrateFromJsonToSqliteAsync(DbPath));

        var db = new DatabaseService();
        var storedAvatar = Assert.Single(await db.GetAvatarsAsync());
        Assert.Equal((avatar.Id, "Json Mia"), (storedAvatar.Id, storedAvatar.Name));
        var storedOutfit = Assert.Single(storedAvatar.Outfits);
        Assert.Equal((gown.Id, "Gown", "red, elegant"), (storedOutfit.Id, storedOutfit.Name, storedOutfit.Tags));
        var storedRoom = Assert.Single(await db.GetRoomsAsync());
        Assert.Equal((room.Id, "Json loft"), (storedRoom.Id, storedRoom.Name));
        var storedEvent = Assert.Single(await db.GetEventsAsync());
        Assert.Equal(("Gala", gown.Id, room.Id), (storedEvent.Name, storedEvent.AssignedOutfitId!.Value, storedEvent.AssignedRoomId!.Value));

        // After a successful migration each split file is expected to be renamed with a .migrated
        // suffix, so its original name no longer exists.
        foreach (var file in new[] { "avatars.json", "rooms.json", "events.json" })
        {
            Assert.False(File.Exists(Path.Combine(DataFolder, file)), file);
            Assert.True(File.Exists(Path.Combine(DataFolder, file + ".migrated")), file + ".migrated");
        }
    }

    [Fact]
    public async Task AppDataInTheAppFolder_IsFound_AndMovedIn_BesideASplitFileWithTheSameRoom()
    {
        var avatar = new Avatar { Name = "Legacy Mia" };
        avatar.Outfits.Add(new Outfit { Name = "Gown", AvatarFilePath = "/o/gown.avatar" });
        var shared = new Room { Name = "Shared loft", WorldFilePath = "/r/loft.world" };
        var club = new Room { Name = "Old club", WorldFilePath = "/r/club.world" };
        new DataManager().SaveData(new AppData { Avatars = [avatar], Rooms = [shared, club] }); // one folder above Data
        var manager = new DatabaseManager();
        // At this point only the legacy appdata.json exists, so HasJsonData must find it there.
        Assert.True(manager.HasJsonData());

        // The shared room, with the same Id, is now in both the legacy file and a split file; the
        // expected two rooms show that it must be stored once.
        new SplitDataManager().SaveRooms([shared]);
        Assert.True(await manager.MigrateFromJsonAsync());

        var db = manager.GetDatabaseService();
        Assert.Equal("Gown", Assert.Single(Assert.Single(await db.GetAvatarsAsync()).Outfits).Name);
        // Order() sorts the names so the check does not depend on the order in which rooms come
        // back.
        Assert.Equal(new[] { "Old club", "Shared loft" }, (await db.GetRoomsAsync()).Select(r => r.Name).Order());
    }
}
