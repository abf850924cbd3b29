/*
 * Handles the contact buttons on an About panel. Two buttons hand a fixed address to the shell so
 * the default browser opens it. A third button copies a username to the clipboard. Every failure
 * is reported through the app's BackupMessageDialog, with the exception details and the hosting
 * window as owner. The copy button also changes its label and is disabled for two seconds, with a
 * DispatcherTimer restoring it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OutfitManager.Views.About
{
    public partial class ContactSection : UserControl
    {
        /// <summary>
        /// Fixed contact details shared by the handlers below; the username is what the copy button
        /// puts on the clipboard.
        /// </summary>
        private const string DiscordUsername = "Example.user";
        private const string WebsiteUrl = "https://studio-site.example";
        private const string DiscordServerUrl = "https://discord.gg/exampleinvite";

        public ContactSection()
        {
            InitializeComponent();
        }

        private void JoinDiscordServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URL to the operating system's registered handler
                // instead of treating it as a program path.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = DiscordServerUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The full exception text goes into the dialog's details argument, and the message
                // spells out the link so the user can open it by hand.
                Dialogs.BackupMessageDialog.Show("Error",
                    $"Could not open Discord invite link: {ex.Message}\n\nPlease visit: https://discord.gg/exampleinvite",
                    Dialogs.BackupMessageDialog.MessageType.Error,
                    ex.ToString(),
                    Window.GetWindow(this));
            }
        }

        private void CopyDiscord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard; the catch
                // below turns that into an error dialog.
                Clipboard.SetText(DiscordUsername);
                
                // Visual feedback
                if (sender is Button button)
                {
                    // The original content is captured so the timer can restore it.
                    var originalContent = button.Content;
                    button.Content = "✓ Copied!";
                    // Disabling the button blocks a second click during the two seconds; otherwise
                    // that click would capture "✓ Copied!" as the content to restore, and the
                    // label would stay stuck.
                    button.IsEnabled = false;
                    
                    // Reset after 2 seconds
                    var timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    // DispatcherTimer ticks on the UI thread, so the handler can touch the button
                    // directly; Stop makes the reset run once.
                    timer.Tick += (s, args) =>
                    {
                        button.Content = originalContent;
                        button.IsEnabled = true;
                        timer.Stop();
                    };
                    timer.Start();
                }
                
                // A null details argument leaves the success dialog with no extra text.
                Dialogs.BackupMessageDialog.Show("Copied!",
                    $"Discord username '{DiscordUsername}' copied to clipboard!\n\nPaste it in Discord to contact me.",
                    Dialogs.BackupMessageDialog.MessageType.Success,
                    null,
                    Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                Dialogs.BackupMessageDialog.Show("Error",
                    $"Failed to copy to clipboard: {ex.Message}",
                    Dialogs.BackupMessageDialog.MessageType.Error,
                    ex.ToString(),
                    Window.GetWindow(this));
            }
        }

        private void OpenWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = WebsiteUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // A failed website launch is reported as a warning rather than an error, unlike
                // the invite link above.
                Dialogs.BackupMessageDialog.Show("Error",
                    $"Could not open website: {ex.Message}\n\nPlease visit: https://studio-site.example",
                    Dialogs.BackupMessageDialog.MessageType.Warning,
                    ex.ToString(),
                    Window.GetWindow(this));
            }
        }
    }
}
