namespace OutfitManager.Dialogs;

/// <summary>
/// Cache clear dialog result enumeration.
/// </summary>
public enum CacheClearResult
{
    /// <summary>
    /// Cancelled is zero, so an unset result reads as cancelled.
    /// </summary>
    Cancelled,
    Ok,
    Yes,
    No
}
