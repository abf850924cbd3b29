namespace OutfitManager.Models;

/// <summary>
/// Sort options for outfit and room lists.
/// </summary>
public enum SortOption
{
    /// <summary>
    /// NameAsc is zero, so an unset sort option equals NameAsc.
    /// </summary>
    NameAsc,
    NameDesc,
    DateNewest,
    DateOldest,
    RatingHighest,
    RatingLowest,
    CategoryAsc
}
