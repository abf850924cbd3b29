using System;
using System.Windows;
using OutfitManager.Dialogs;

namespace OutfitManager.Services;

/// <summary>
/// Service for managing dialog windows.
/// </summary>
public class DialogService : IDialogService
{
    private readonly Window _owner;

    /// <summary>
    /// Initializes a new instance of the DialogService class.
    /// </summary>
    /// <param name="owner">The owner window for dialogs.</param>
    public DialogService(Window owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Shows the About dialog.
    /// </summary>
    public void ShowAboutDialog()
    {
        // Setting Owner keeps the dialog above the owner window.
        var dialog = new AboutDialog
        {
            Owner = _owner
        };
        // ShowDialog is modal and blocks this call until the dialog is closed.
        dialog.ShowDialog();
    }

    /// <summary>
    /// Shows the Crash dialog with exception details.
    /// </summary>
    /// <param name="exception">The exception to display.</param>
    public void ShowCrashDialog(Exception exception)
    {
        var dialog = new CrashDialog(exception)
        {
            Owner = _owner
        };
        dialog.ShowDialog();
    }
}
