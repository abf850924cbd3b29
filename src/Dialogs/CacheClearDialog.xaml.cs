/*
 * Builds one of five cache prompts in a borderless window. The constructor applies the window
 * settings, then a switch on CacheClearDialogType fills in the title, icon, message and a fresh
 * set of buttons. Texts that need data take the cache path and formatted size from the
 * CacheClearingService passed in. Each generated button stores its CacheClearResult in Result and
 * closes the dialog, while the close button records Cancelled, so callers read Result after
 * ShowDialog returns. A type with no case leaves the XAML defaults in place.
 */
using System.Windows;
using System.Windows.Media;
using OutfitManager.Services;

namespace OutfitManager.Dialogs
{
    /// <summary>
    /// Custom dialog for cache clearing operations
    /// </summary>
    public partial class CacheClearDialog : Window
    {
        /// <summary>
        /// Holds default(CacheClearResult) until a button or the close button sets it.
        /// </summary>
        public CacheClearResult Result { get; private set; }

        public CacheClearDialog(CacheClearingService cacheService, CacheClearDialogType dialogType)
        {
            InitializeComponent();
            
            // Make dialog non-resizable
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            // AllowsTransparency requires WindowStyle.None and must be set before the window is
            // shown, which is why both are set here in the constructor; with the transparent
            // background, only the shapes drawn in XAML are visible.
            AllowsTransparency = true;
            Background = System.Windows.Media.Brushes.Transparent;
            
            // Configure dialog based on type
            ConfigureDialog(cacheService, dialogType);
        }

        /// <summary>
        /// There is no default branch, so an unlisted dialog type changes nothing and keeps the
        /// XAML's text and buttons.
        /// </summary>
        private void ConfigureDialog(CacheClearingService cacheService, CacheClearDialogType dialogType)
        {
            switch (dialogType)
            {
                case CacheClearDialogType.CacheNotFound:
                    ConfigureCacheNotFoundDialog(cacheService);
                    break;
                    
                case CacheClearDialogType.ConfirmClear:
                    ConfigureConfirmClearDialog(cacheService);
                    break;
                    
                case CacheClearDialogType.Success:
                    ConfigureSuccessDialog(cacheService);
                    break;
                    
                case CacheClearDialogType.Failed:
                    ConfigureFailedDialog();
                    break;
                    
                case CacheClearDialogType.ChatRunning:
                    ConfigureChatRunningDialog();
                    break;
            }
        }

        /// <summary>
        /// The path shown is whatever the service reports, so the message names where the service
        /// looked, not necessarily where the chat program is installed.
        /// </summary>
        private void ConfigureCacheNotFoundDialog(CacheClearingService cacheService)
        {
            TitleText.Text = "Cache Not Found";
            IconText.Text = "ℹ️";
            MessageText.Text = $"3DXChat cache not found.\n\n" +
                              $"The cache file does not exist at:\n{cacheService.GetCachePath()}\n\n" +
                              $"This might mean:\n" +
                              $"• 3DXChat has never been run\n" +
                              $"• Cache is already cleared\n" +
                              $"• 3DXChat is installed in a different location";
            
            // Clearing first removes any buttons declared in XAML, so each dialog type shows only
            // the buttons it adds itself.
            ButtonPanel.Children.Clear();
            var okButton = CreateButton("OK", CacheClearResult.Ok);
            ButtonPanel.Children.Add(okButton);
        }

        private void ConfigureConfirmClearDialog(CacheClearingService cacheService)
        {
            TitleText.Text = "Clear Cache";
            IconText.Text = "🧹";
            
            // The size is read while the dialog is built, so it describes the file as it is before
            // any deletion.
            string cacheSizeText = cacheService.GetFormattedCacheSize();
            string cachePath = cacheService.GetCachePath();
            
            MessageText.Text = $"Clear 3DXChat Avatar Cache?\n\n" +
                              $"Cache File: {System.IO.Path.GetFileName(cachePath)}\n" +
                              $"Cache Size: {cacheSizeText}\n\n" +
                              $"This will delete the avatar cache file and may help resolve:\n" +
                              $"• Avatar loading issues\n" +
                              $"• Corrupted avatar data\n" +
                              $"• Performance problems\n\n" +
                              $"Note: 3DXChat will rebuild the cache on next startup.\n\n" +
                              $"Do you want to proceed?";
            
            ButtonPanel.Children.Clear();
            var yesButton = CreateButton("Yes, Clear Cache", CacheClearResult.Yes);
            var noButton = CreateButton("Cancel", CacheClearResult.No);
            // Buttons are added in this order, Yes then Cancel; each one's 8-pixel left margin
            // spaces them apart.
            ButtonPanel.Children.Add(yesButton);
            ButtonPanel.Children.Add(noButton);
        }

        private void ConfigureSuccessDialog(CacheClearingService cacheService)
        {
            TitleText.Text = "Cache Cleared";
            IconText.Text = "✅";
            
            // The size the service read just before it deleted the file.
            string cacheSizeText = cacheService.GetFormattedCacheSize(cacheService.ClearedSize);
            
            MessageText.Text = $"Cache cleared successfully!\n\n" +
                              $"Freed up: {cacheSizeText}\n\n" +
                              $"The 3DXChat avatar cache has been deleted.\n" +
                              $"3DXChat will rebuild it automatically on next startup.";
            
            ButtonPanel.Children.Clear();
            var okButton = CreateButton("OK", CacheClearResult.Ok);
            ButtonPanel.Children.Add(okButton);
        }

        /// <summary>
        /// The Failed and ChatRunning variants use fixed text only, so they take no service.
        /// </summary>
        private void ConfigureFailedDialog()
        {
            TitleText.Text = "Cache Clear Failed";
            IconText.Text = "❌";
            
            MessageText.Text = "Failed to clear cache.\n\n" +
                              "The cache file might be in use by 3DXChat.\n" +
                              "Please close 3DXChat and try again.";
            
            ButtonPanel.Children.Clear();
            var okButton = CreateButton("OK", CacheClearResult.Ok);
            ButtonPanel.Children.Add(okButton);
        }

        private void ConfigureChatRunningDialog()
        {
            TitleText.Text = "3DXChat Running";
            IconText.Text = "⚠️";
            
            MessageText.Text = "3DXChat is currently running.\n\n" +
                              "Clearing the cache while 3DXChat is running may cause issues.\n" +
                              "It's recommended to close 3DXChat first.\n\n" +
                              "Do you want to continue anyway?";
            
            ButtonPanel.Children.Clear();
            // Continuing maps to Yes, so callers can handle it the same way as the confirm
            // prompt's go-ahead.
            var yesButton = CreateButton("Continue Anyway", CacheClearResult.Yes);
            var noButton = CreateButton("Cancel", CacheClearResult.No);
            ButtonPanel.Children.Add(yesButton);
            ButtonPanel.Children.Add(noButton);
        }

        /// <summary>
        /// Only the Yes result gets the ModernButton style; Ok and No buttons get SecondaryButton.
        /// FindResource throws if either style key is missing.
        /// </summary>
        private System.Windows.Controls.Button CreateButton(string text, CacheClearResult result)
        {
            var button = new System.Windows.Controls.Button
            {
                Content = text,
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(20, 10, 20, 10),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                MinWidth = 120,
                Height = 40
            };
            
            // Apply styling based on result type
            if (result == CacheClearResult.Yes)
            {
                button.Style = (System.Windows.Style)FindResource("ModernButton");
            }
            else
            {
                button.Style = (System.Windows.Style)FindResource("SecondaryButton");
            }
            
            // The lambda captures result, so each button reports its own value when clicked.
            button.Click += (s, e) =>
            {
                Result = result;
                // Every generated button sets DialogResult to true, No included, so callers must
                // read Result rather than DialogResult to learn the choice.
                DialogResult = true;
                Close();
            };
            
            return button;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Cancelled marks the window's own close button, apart from the No button, and
            // DialogResult is false only on this path.
            Result = CacheClearResult.Cancelled;
            DialogResult = false;
            Close();
        }
    }
}
