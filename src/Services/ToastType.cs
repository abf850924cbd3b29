using System.Windows.Threading;

namespace OutfitManager.Services;

/// <summary>
/// Toast notification types.
/// </summary>
public enum ToastType
{
    /// <summary>
    /// Success is zero, so an unset toast type equals Success.
    /// </summary>
    Success,
    Info,
    Warning,
    Error
}
