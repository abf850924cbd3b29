namespace OutfitManager.Services;

/// <summary>
/// Status types for the status bar.
/// </summary>
public enum StatusType
{
    /// <summary>
    /// Ready is zero, so an unset status equals Ready.
    /// </summary>
    Ready,
    Loading,
    Success,
    Warning,
    Error,
    Info
}
