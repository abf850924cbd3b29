/*
 * Checks VersionManagementService linking an outfit or a room as version 0 of a main one, working
 * through a database started as the app starts it. Linking renames the linked item after the main
 * one, and unlinking removes only the link. Both items remain stored afterwards.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class VersionTests : TempDataTest
{
    [Fact]
    public async Task OutfitVersion_LinkNamesItV2_AndUnlinkUndoesTheLink()
    {
        var db = await StartDatabaseAsync();
        var avatar = new Avatar { Name = "Mia" };
        await db.AddAvatarAsync(avatar);
        var main = new Outfit { Name = "Gala", AvatarFilePath = "/o/gala.avatar" };
        var other = new Outfit { Name = "Gala blue", AvatarFilePath = "/o/gala-blue.avatar" };
        await db.AddOutfitForAvatarAsync(avatar.Id, main);
        await db.AddOutfitForAvatarAsync(avatar.Id, other);
        var versions = new VersionManagementService(db);

        // The versions dialog picks the outfit from GetOutfitsAsync.
        var picked = (await db.GetOutfitsAsync()).Single(o => o.Id == other.Id);
        // Linking at index 0 renames the picked outfit to the main outfit's name plus " V2", so
        // "Gala blue" becomes "Gala V2".
        await versions.LinkOutfitAsVersionAsync(main, picked, 0);

        Assert.Equal("Gala V2", (await db.GetOutfitAsync(other.Id))!.Name);
        Assert.Equal([other.Id], await db.GetAllLinkedVersionOutfitIdsAsync());
        // The linked outfit stays in the avatar's outfit list, so the avatar still has two
        // outfits.
        Assert.Equal(2, Assert.Single(await db.GetAvatarsAsync()).Outfits.Count);

        await versions.UnlinkOutfitVersionAsync(main.Id, 0);
        Assert.Empty(await db.GetAllLinkedVersionOutfitIdsAsync());
        // Unlinking removes the link but keeps the outfit stored.
        Assert.NotNull(await db.GetOutfitAsync(other.Id));
    }

    [Fact]
    public async Task RoomVersion_LinkNamesItV2_IsFoundBothWays_AndUnlinkUndoesIt()
    {
        var db = await StartDatabaseAsync();
        var loft = new Room { Name = "Loft", WorldFilePath = "/r/loft.world" };
        var night = new Room { Name = "Loft at night", WorldFilePath = "/r/loft-night.world" };
        await db.AddRoomAsync(loft);
        await db.AddRoomAsync(night);
        var versions = new VersionManagementService(db);

        await versions.LinkRoomAsVersionAsync(loft, (await db.GetRoomsAsync()).Single(r => r.Id == night.Id), 0);

        var v2 = await versions.GetVersionRoomAsync(loft, 0);
        Assert.Equal((night.Id, "Loft V2"), (v2!.Id, v2.Name));
        Assert.Equal([night.Id], await db.GetAllLinkedVersionRoomIdsAsync());
        var info = await versions.GetVersionInfoAsync(night.Id);
        Assert.Equal((loft.Id, night.Id, 0), (info!.MainRoomId, info.VersionRoomId, info.VersionIndex));
        // Version info is found through the version room's Id; the main room's Id gives null.
        Assert.Null(await versions.GetVersionInfoAsync(loft.Id));

        await versions.UnlinkRoomVersionAsync(loft.Id, 0);
        Assert.Null(await versions.GetVersionRoomAsync(loft, 0));
        Assert.Null(await versions.GetVersionInfoAsync(night.Id));
        Assert.Empty(await db.GetAllLinkedVersionRoomIdsAsync());
        // Unlinking leaves both rooms stored.
        Assert.Equal(2, (await db.GetRoomsAsync()).Count);
    }
}
