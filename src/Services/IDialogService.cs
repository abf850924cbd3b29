using System.Windows;

namespace OutfitManager.Services;

/// <summary>
/// Interface for dialog service.
/// </summary>
public interface IDialogService
{
    void ShowAboutDialog();
    /// <summary>
    /// Receives the exception that led to the crash dialog.
    /// </summary>
    void ShowCrashDialog(Exception exception);
}
