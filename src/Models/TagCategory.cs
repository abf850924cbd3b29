namespace OutfitManager.Models;

/// <summary>
/// Categories for organizing tags (for display purposes).
/// </summary>
public enum TagCategory
{
    /// <summary>
    /// Color is zero, the default for an unset tag category.
    /// </summary>
    Color,
    Style,
    Occasion,
    Custom
}
