namespace OutfitManager.Services;

/// <summary>
/// Backup types.
/// </summary>
public enum BackupType
{
    /// <summary>Automatic backup triggered by interval or event.</summary>
    Auto,
    /// <summary>Manual backup triggered by user.</summary>
    Manual
}
