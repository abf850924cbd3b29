/*
 * Code-behind for an About panel with a button that opens an invite link in the default browser.
 * If launching fails, the link is shown in an error box so the user can still reach it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Views.About
{
    public partial class CommunitySection : UserControl
    {
        public CommunitySection()
        {
            InitializeComponent();
        }

        private void JoinDiscord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the operating system pick the registered handler for the
                // URL. Without it, Process.Start would try to run the address as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://discord.gg/exampleinvite",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not open Discord invite link: {ex.Message}\n\nPlease visit: https://discord.gg/exampleinvite",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
