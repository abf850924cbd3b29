/*
 * Hosts toast notifications; a close-button click hands the toast stored in that button's Tag to
 * the shared notification service for dismissal.
 */
using System.Windows.Controls;
using WpfButton = System.Windows.Controls.Button;
using OutfitManager.Services;

namespace OutfitManager.Controls;

/// <summary>
/// Container for displaying toast notifications.
/// </summary>
public partial class ToastContainer : UserControl
{
    public ToastContainer()
    {
        InitializeComponent();
    }

    private void CloseToast_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Clicks from anything but a button whose Tag holds a toast are ignored.
        if (sender is WpfButton button && button.Tag is ToastNotification toast)
        {
            ToastNotificationService.Instance.Dismiss(toast);
        }
    }
}
