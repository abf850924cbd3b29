/*
 * Shows a modal message window whose icon and border colour are picked from a MessageType, with an
 * optional details box. The static Show helper builds the window, attaches an owner when one is
 * given, and returns ShowDialog's result: true from OK, false from the close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OutfitManager.Dialogs
{
    /// <summary>
    /// Dialog for displaying backup-related messages (delete results, etc.)
    /// </summary>
    public partial class BackupMessageDialog : Window
    {
        /// <summary>
        /// Only Success, Warning and Error have their own case in the constructor; Info and any
        /// other value fall to the default branch.
        /// </summary>
        public enum MessageType
        {
            Success,
            Warning,
            Error,
            Info
        }

        /// <summary>
        /// The details box is made visible only when details has non-whitespace text; null, empty
        /// or blank details leave it as the XAML declares it.
        /// </summary>
        public BackupMessageDialog(string title, string message, MessageType type = MessageType.Info, string? details = null)
        {
            InitializeComponent();
            
            TitleText.Text = title;
            MessageText.Text = message;
            
            // Set icon and color based on type
            switch (type)
            {
                case MessageType.Success:
                    IconText.Text = "✅";
                    MainBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(16, 185, 129));
                    break;
                case MessageType.Warning:
                    IconText.Text = "⚠️";
                    MainBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(245, 158, 11));
                    break;
                case MessageType.Error:
                    IconText.Text = "❌";
                    MainBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(239, 68, 68));
                    break;
                default:
                    IconText.Text = "ℹ️";
                    // FindResource throws when the key cannot be found, so the fallback colour
                    // (217, 70, 239) only covers a resource that exists but is not a Brush.
                    MainBorder.BorderBrush = FindResource("Accent1Brush") as Brush ?? new SolidColorBrush(Color.FromRgb(217, 70, 239));
                    break;
            }
            
            // Show details if provided
            if (!string.IsNullOrWhiteSpace(details))
            {
                DetailsBorder.Visibility = Visibility.Visible;
                DetailsText.Text = details;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is valid only while the window runs under ShowDialog, so this
            // dialog must be opened modally, as Show does.
            DialogResult = true;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Reports false so callers can tell the close button apart from OK.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Shows a message dialog and returns whether the user clicked OK
        /// </summary>
        public static bool? Show(string title, string message, MessageType type = MessageType.Info, string? details = null, Window? owner = null)
        {
            var dialog = new BackupMessageDialog(title, message, type, details);
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            // Blocks until the window closes and returns the DialogResult set by whichever button
            // closed it.
            return dialog.ShowDialog();
        }
    }
}
