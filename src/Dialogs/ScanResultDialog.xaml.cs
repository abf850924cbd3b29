/*
 * Fills one result window for a folder scan in one of three states: success with a column of
 * statistics, or an error or warning with a single coloured message. Each Set method chooses which
 * of StatsContainer and InfoContainer is visible and rewrites the icon, title and message line.
 * The success path builds its statistic rows in code through CreateStatRow. The states share the
 * same controls, so each setter overwrites the shared properties it relies on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OutfitManager.Dialogs
{
    /// <summary>
    /// Dialog to display scan results
    /// </summary>
    public partial class ScanResultDialog : Window
    {
        public ScanResultDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// modifiedItems defaults to 0, so callers without update counts get only the folder and
        /// new-item rows. Example: totalScanned 12 with 0 new and 0 modified gives the folder row
        /// plus the no-change row. totalScanned 0 gives only the folder row, showing 0.
        /// </summary>
        public void SetSuccessResult(string title, string message, int totalScanned, int newItemsFound, int modifiedItems = 0)
        {
            IconText.Text = "✅";
            
            TitleText.Text = title;
            MessageText.Text = message;
            
            // Clear statistics panel
            StatsPanel.Children.Clear();
            
            // Show statistics container
            StatsContainer.Visibility = Visibility.Visible;
            InfoContainer.Visibility = Visibility.Collapsed;
            
            // Reset Info container border color to normal
            // An earlier error or warning call may have recoloured this border, so it is set
            // back to the theme brush.
            InfoContainer.BorderBrush = FindResource("BorderBrush") as Brush;
            
            // Add statistics rows
            var foldersRow = CreateStatRow("📂 Folders Scanned:", totalScanned.ToString(), 
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6")));
            // The folder count row is always added, even when it is zero.
            StatsPanel.Children.Add(foldersRow);
            
            if (newItemsFound > 0)
            {
                var newRow = CreateStatRow("✨ New Items Found:", newItemsFound.ToString(), 
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#10B981")));
                StatsPanel.Children.Add(newRow);
            }
            
            if (modifiedItems > 0)
            {
                var modifiedRow = CreateStatRow("🔄 Updated Items:", modifiedItems.ToString(), 
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B")));
                StatsPanel.Children.Add(modifiedRow);
            }
            
            // The no-change note appears only when at least one folder was scanned and nothing was
            // new or updated.
            if (newItemsFound == 0 && modifiedItems == 0 && totalScanned > 0)
            {
                // Here the emoji serves as the label and the sentence as the bold value.
                var noChangeRow = CreateStatRow("ℹ️", "No new or updated items found.", 
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF")));
                StatsPanel.Children.Add(noChangeRow);
            }
        }

        public void SetErrorResult(string title, string errorMessage)
        {
            IconText.Text = "❌";
            
            TitleText.Text = title;
            // The caller's title is kept, but the message line is fixed text; the caller's error
            // text goes into InfoText instead.
            MessageText.Text = "An error occurred while scanning.";
            
            // Hide statistics container, show error message
            StatsContainer.Visibility = Visibility.Collapsed;
            InfoContainer.Visibility = Visibility.Visible;
            InfoText.Text = errorMessage;
            // The text and the border use the same colour string, so the info box reads as one
            // colour. The warning path follows the same pattern with its own colour.
            InfoText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF4444"));
            
            // Change container border color to red
            InfoContainer.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EF4444"));
        }

        public void SetWarningResult(string title, string warningMessage)
        {
            IconText.Text = "⚠️";
            
            TitleText.Text = title;
            MessageText.Text = "Please check the information below.";
            
            // Hide statistics container, show warning message
            StatsContainer.Visibility = Visibility.Collapsed;
            InfoContainer.Visibility = Visibility.Visible;
            InfoText.Text = warningMessage;
            InfoText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B"));
            
            // Change container border color to amber
            InfoContainer.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F59E0B"));
        }

        /// <summary>
        /// Builds one horizontal label and value row. The label's MinWidth of 200 lines the values
        /// up in a column when labels differ in length, and the bottom margin of 14 spaces the rows
        /// apart.
        /// </summary>
        private StackPanel CreateStatRow(string label, string value, Brush valueColor)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 14)
            };

            // Label
            var labelText = new TextBlock
            {
                Text = label,
                FontSize = 14,
                Foreground = FindResource("SecondaryTextBrush") as Brush,
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = 200
            };
            panel.Children.Add(labelText);

            // Value
            var valueText = new TextBlock
            {
                Text = value,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = valueColor,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            panel.Children.Add(valueText);

            return panel;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Centering runs once the window handle exists, using the owner's position and this
        /// window's Width and Height. Example: an owner with Left 100 and Width 1000 and a dialog
        /// 400 wide gives Left = 100 + (1000 − 400) / 2 = 400. Without an owner, the position is
        /// left unchanged.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            
            // Center on owner
            if (Owner != null)
            {
                Left = Owner.Left + (Owner.Width - Width) / 2;
                Top = Owner.Top + (Owner.Height - Height) / 2;
            }
        }
    }
}
