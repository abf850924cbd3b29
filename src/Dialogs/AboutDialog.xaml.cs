/*
 * Backs the about window: one handler closes it, one copies a contact name to the clipboard and
 * briefly turns the clicked button into a disabled "copied" label, and one hands a web address to
 * the shell so the default browser opens it. Clipboard and launch failures are caught and shown in
 * message boxes instead of being thrown on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace OutfitManager.Dialogs
{
    /// <summary>
    /// About dialog with credits, version info, and contact details
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Contact name put on the clipboard and quoted in the confirmation message.
        /// </summary>
        private const string DiscordUsername = "example.user";
        /// <summary>
        /// Opened through the shell, and repeated in the error message so the user can still reach
        /// it by hand if the launch fails.
        /// </summary>
        private const string WebsiteUrl = "https://outfit-tools.example";
        
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyDiscord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetText can throw when another process holds the clipboard; the catch below
                // turns that into an error box, and the button feedback is skipped because it
                // comes after this call.
                Clipboard.SetText(DiscordUsername);

                // Visual feedback
                if (sender is Button button)
                {
                    // Store original content
                    var originalContent = button.Content;
                    // Disabling the button blocks a second click while the label shows success, so
                    // the original content captured above is never overwritten by the "Copied!"
                    // text.
                    button.Content = "✓ Copied!";
                    button.IsEnabled = false;

                    // Create timer to reset button
                    var timer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    // The handler closes over button, originalContent and timer; stopping the
                    // timer inside it makes the reset run once, two seconds after the click.
                    timer.Tick += (s, args) =>
                    {
                        button.Content = originalContent;
                        button.IsEnabled = true;
                        timer.Stop();
                    };
                    timer.Start();
                }

                MessageBox.Show(
                    $"Discord username '{DiscordUsername}' copied to clipboard!\n\n" +
                    "Paste it in Discord to contact me.",
                    "Copied!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to copy to clipboard: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// UseShellExecute = true lets the shell resolve the address to the default browser; with
        /// it false, FileName would be treated as an executable to run and the start would fail.
        /// </summary>
        private void OpenWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open website in default browser
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = WebsiteUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Could not open website: {ex.Message}\n\n" +
                    $"Please visit: {WebsiteUrl}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
