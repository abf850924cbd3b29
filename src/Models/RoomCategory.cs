namespace OutfitManager.Models;

/// <summary>
/// Categories for organizing rooms/worlds.
/// </summary>
public enum RoomCategory
{
    /// <summary>
    /// Home is zero and the default for an unset category.
    /// </summary>
    Home,
    Party,
    Beach,
    Club,
    Nature,
    Fantasy,
    Business,
    Adult,
    Other
}
