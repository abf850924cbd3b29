using OutfitManager.Models;

namespace OutfitManager.Services;

/// <summary>
/// Service for managing outfit and room version relationships
/// </summary>
public class VersionManagementService
{
    private readonly DatabaseService _databaseService;

    public VersionManagementService(DatabaseService databaseService)
    {
        _databaseService = databaseService;
    }

    /// <summary>
    /// Gets the main outfit (key 0) and its versions (keys 1-4)
    /// </summary>
    public async Task<Dictionary<int, Outfit>> GetOutfitVersionsWithDataAsync(Guid mainOutfitId)
    {
        // Missing records leave gaps: if the main item is not found, key 0 is absent while
        // versions can still appear.
        var result = new Dictionary<int, Outfit>();

        // Add main outfit (V1)
        var mainOutfit = await _databaseService.GetOutfitAsync(mainOutfitId);
        if (mainOutfit != null)
        {
            result[0] = mainOutfit;
        }

        // Add version outfits (V2-V5, indexed 1-4)
        var versions = await _databaseService.GetOutfitVersionsAsync(mainOutfitId);
        foreach (var version in versions)
        {
            // One lookup per link, so up to four extra queries.
            var versionOutfit = await _databaseService.GetOutfitAsync(version.VersionOutfitId);
            if (versionOutfit != null)
            {
                // VersionIndex 2 (shown as V4) goes under key 3.
                result[version.VersionIndex + 1] = versionOutfit; // VersionIndex 0-3 -> Dictionary 1-4
            }
        }

        return result;
    }

    /// <summary>
    /// Links an existing outfit as a version of the main outfit
    /// </summary>
    public async Task LinkOutfitAsVersionAsync(Outfit mainOutfit, Outfit versionOutfit, int versionIndex)
    {
        // Only indices 0 to 3 are valid, which limits a main item to four versions, V2 to V5.
        if (versionIndex < 0 || versionIndex > 3)
            throw new ArgumentException("Version index must be between 0 and 3 (V2-V5)", nameof(versionIndex));

        // Check if version slot is already occupied
        var existingVersions = await _databaseService.GetOutfitVersionsAsync(mainOutfit.Id);
        // Checked before any change, so a taken slot throws without renaming the outfit.
        if (existingVersions.Any(v => v.VersionIndex == versionIndex))
            throw new InvalidOperationException($"Version slot V{versionIndex + 2} is already occupied.");

        // Rename the version outfit with V2-V5 suffix
        int versionNumber = versionIndex + 2; // 0->2, 1->3, 2->4, 3->5
        // Example: main "Party" with index 1 becomes "Party V3". The rename is saved before the
        // link, so if the link fails the outfit keeps its new name.
        versionOutfit.Name = $"{mainOutfit.Name} V{versionNumber}";
        await _databaseService.UpdateOutfitAsync(versionOutfit);

        // Create version link
        var versionLink = new OutfitVersion
        {
            Id = Guid.NewGuid(),
            MainOutfitId = mainOutfit.Id,
            VersionOutfitId = versionOutfit.Id,
            VersionIndex = versionIndex
        };

        await _databaseService.AddOutfitVersionAsync(versionLink);
    }

    /// <summary>
    /// Removes a version link from the database without deleting the outfit
    /// </summary>
    public async Task UnlinkOutfitVersionAsync(Guid mainOutfitId, int versionIndex)
    {
        var versions = await _databaseService.GetOutfitVersionsAsync(mainOutfitId);
        var versionToRemove = versions.FirstOrDefault(v => v.VersionIndex == versionIndex);

        if (versionToRemove != null)
        {
            // Nothing happens if the slot is empty. The outfit keeps its "Vn" name after the link
            // is removed.
            await _databaseService.RemoveOutfitVersionAsync(versionToRemove.Id);
        }
    }

    /// <summary>
    /// Gets the next available version slot (0-3) or -1 if all slots are full
    /// </summary>
    public async Task<int> GetNextAvailableVersionSlotAsync(Guid mainOutfitId)
    {
        var existingVersions = await _databaseService.GetOutfitVersionsAsync(mainOutfitId);
        var occupiedSlots = existingVersions.Select(v => v.VersionIndex).ToHashSet();

        // Check all 4 slots (0-3)
        for (int i = 0; i < 4; i++)
        {
            // The lowest free slot wins: with slots 0 and 2 taken, 1 is returned.
            if (!occupiedSlots.Contains(i))
                return i;
        }

        return -1; // All slots full
    }

    /// <summary>
    /// Checks if more version slots are available for a main outfit
    /// </summary>
    public async Task<bool> CanAddMoreVersionsAsync(Guid mainOutfitId)
    {
        var count = (await _databaseService.GetOutfitVersionsAsync(mainOutfitId)).Count;
        // Counts links, not slot numbers, and so matches the slot search only while indices stay
        // unique.
        return count < 4;
    }

    /// <summary>
    /// Gets the count of version slots used (0-4, excluding V1)
    /// </summary>
    public async Task<int> GetVersionCountAsync(Guid mainOutfitId)
    {
        return (await _databaseService.GetOutfitVersionsAsync(mainOutfitId)).Count;
    }

    // ==================== ROOM VERSION MANAGEMENT ====================

    /// <summary>
    /// Gets the main room (key 0) and its versions (keys 1-4)
    /// </summary>
    public async Task<Dictionary<int, Room>> GetRoomVersionsWithDataAsync(Guid mainRoomId)
    {
        var result = new Dictionary<int, Room>();

        // Add main room (V1)
        var mainRoom = await _databaseService.GetRoomAsync(mainRoomId);
        if (mainRoom != null)
        {
            result[0] = mainRoom;
        }

        // Add version rooms (V2-V5, indexed 1-4)
        var versions = await _databaseService.GetRoomVersionsAsync(mainRoomId);
        foreach (var version in versions)
        {
            var versionRoom = await _databaseService.GetRoomAsync(version.VersionRoomId);
            if (versionRoom != null)
            {
                result[version.VersionIndex + 1] = versionRoom; // VersionIndex 0-3 -> Dictionary 1-4
            }
        }

        return result;
    }

    /// <summary>
    /// Links an existing room as a version of the main room
    /// </summary>
    public async Task LinkRoomAsVersionAsync(Room mainRoom, Room versionRoom, int versionIndex)
    {
        // Same range as for outfits: indices 0 to 3, four room versions at most.
        if (versionIndex < 0 || versionIndex > 3)
            throw new ArgumentException("Version index must be between 0 and 3 (V2-V5)", nameof(versionIndex));

        // Check if version slot is already occupied
        var existingVersions = await _databaseService.GetRoomVersionsAsync(mainRoom.Id);
        if (existingVersions.Any(v => v.VersionIndex == versionIndex))
            throw new InvalidOperationException($"Version slot V{versionIndex + 2} is already occupied.");

        // Rename the version room with V2-V5 suffix
        int versionNumber = versionIndex + 2; // 0->2, 1->3, 2->4, 3->5
        // Example: main "Loft" with index 0 becomes "Loft V2", saved before the link is added.
        versionRoom.Name = $"{mainRoom.Name} V{versionNumber}";
        await _databaseService.UpdateRoomAsync(versionRoom);

        // Create version link
        var versionLink = new RoomVersion
        {
            Id = Guid.NewGuid(),
            MainRoomId = mainRoom.Id,
            VersionRoomId = versionRoom.Id,
            VersionIndex = versionIndex
        };

        await _databaseService.AddRoomVersionAsync(versionLink);
    }

    /// <summary>
    /// Removes a room version link from the database without deleting the room
    /// </summary>
    public async Task UnlinkRoomVersionAsync(Guid mainRoomId, int versionIndex)
    {
        var versions = await _databaseService.GetRoomVersionsAsync(mainRoomId);
        var versionToRemove = versions.FirstOrDefault(v => v.VersionIndex == versionIndex);

        if (versionToRemove != null)
        {
            await _databaseService.RemoveRoomVersionAsync(versionToRemove.Id);
        }
    }

    /// <summary>
    /// Gets the next available room version slot (0-3) or -1 if all slots are full
    /// </summary>
    public async Task<int> GetNextAvailableRoomVersionSlotAsync(Guid mainRoomId)
    {
        var existingVersions = await _databaseService.GetRoomVersionsAsync(mainRoomId);
        var occupiedSlots = existingVersions.Select(v => v.VersionIndex).ToHashSet();

        // Check all 4 slots (0-3)
        for (int i = 0; i < 4; i++)
        {
            if (!occupiedSlots.Contains(i))
                return i;
        }

        return -1; // All slots full
    }

    /// <summary>
    /// Checks if more version slots are available for a main room
    /// </summary>
    public async Task<bool> CanAddMoreRoomVersionsAsync(Guid mainRoomId)
    {
        var count = (await _databaseService.GetRoomVersionsAsync(mainRoomId)).Count;
        return count < 4;
    }

    /// <summary>
    /// Gets the count of version slots used (0-4, excluding V1)
    /// </summary>
    public async Task<int> GetRoomVersionCountAsync(Guid mainRoomId)
    {
        return (await _databaseService.GetRoomVersionsAsync(mainRoomId)).Count;
    }

    /// <summary>
    /// Gets the room linked to the main room at a version index (0 = V2), or null
    /// </summary>
    public async Task<Room?> GetVersionRoomAsync(Room mainRoom, int versionIndex)
    {
        var versions = await _databaseService.GetRoomVersionsAsync(mainRoom.Id);
        var link = versions.FirstOrDefault(v => v.VersionIndex == versionIndex);
        return link == null ? null : await _databaseService.GetRoomAsync(link.VersionRoomId);
    }

    /// <summary>
    /// Gets the link that makes this room a version (V2-V5) of another room, or null
    /// </summary>
    public async Task<RoomVersion?> GetVersionInfoAsync(Guid roomId)
    {
        if (!(await _databaseService.GetAllLinkedVersionRoomIdsAsync()).Contains(roomId))
            return null;

        foreach (var room in await _databaseService.GetRoomsAsync())
        {
            var link = (await _databaseService.GetRoomVersionsAsync(room.Id)).FirstOrDefault(v => v.VersionRoomId == roomId);
            if (link != null)
                return link;
        }

        return null;
    }
}
