namespace OutfitManager.Services;

/// <summary>
/// Service for logging errors, warnings and informational messages.
/// </summary>
public interface IErrorLoggingService
{
    /// <summary>
    /// Context defaults to an empty string, so callers may omit it.
    /// </summary>
    void LogError(Exception exception, string context = "");
    void LogWarning(string message, string context = "");
    void LogInfo(string message, string context = "");
}
