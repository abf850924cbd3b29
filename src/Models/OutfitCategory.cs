namespace OutfitManager.Models;

/// <summary>
/// Categories for organizing outfits.
/// </summary>
public enum OutfitCategory
{
    /// <summary>
    /// Party is zero; inserting members earlier shifts later values.
    /// </summary>
    Party,
    Casual,
    Elegant,
    Sport,
    Beach,
    Fantasy,
    Business
}
