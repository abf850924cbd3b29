namespace OutfitManager.Models;

/// <summary>
/// Controls which top-level mode the app is in: managing outfits (clothing) or worlds/rooms.
/// </summary>
public enum AppMode
{
    /// <summary>Clothing/outfit management mode (default).</summary>
    Outfits,

    /// <summary>World/room management mode.</summary>
    Rooms
}
