/*
 * Code-behind for an About panel with a button that opens a donation page in the default browser.
 * If launching fails, an error box shows the page address instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Views.About
{
    public partial class SupportSection : UserControl
    {
        public SupportSection()
        {
            InitializeComponent();
        }

        private void OpenKofi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute is needed for a URL. It lets the OS open the default browser
                // instead of looking for an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://ko-fi.com/examplecreator",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not open Ko-fi link: {ex.Message}\n\nPlease visit: https://ko-fi.com/examplecreator",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
