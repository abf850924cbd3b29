namespace OutfitManager.Models;

/// <summary>
/// Clothing or avatar gender compatibility (may apply to both outfits and assets).
/// </summary>
public enum Gender
{
    /// <summary>
    /// Female is zero, the default for any unset Gender.
    /// </summary>
    Female,
    Male,
    Other
}
