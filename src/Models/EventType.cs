namespace OutfitManager.Models;

/// <summary>
/// Types of events for outfit planning.
/// </summary>
public enum EventType
{
    /// <summary>
    /// Values follow declaration order, so reordering changes each member's number.
    /// </summary>
    Party,
    Date,
    BeachDay,
    ClubNight,
    Casual,
    Formal,
    Shopping,
    Photoshoot,
    Other
}
