/*
 * Shows a tree of ready drives whose folders load lazily. Each node that may have children gets a
 * placeholder child, and its first expansion replaces that with up to 50 subfolders. Each node's
 * Tag holds its full path, which selection copies to SelectedPath and the text box; Select closes
 * only once a path has been chosen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Views
{
    public partial class FolderBrowserDialog : Window
    {
        /// <summary>
        /// Stays empty until a folder node is selected. The caller reads it after DialogResult
        /// true.
        /// </summary>
        public string SelectedPath { get; private set; } = string.Empty;

        public FolderBrowserDialog()
        {
            InitializeComponent();
            LoadDrives();
        }

        private void LoadDrives()
        {
            try
            {
                var drives = DriveInfo.GetDrives().Where(d => d.IsReady).ToList();
                foreach (var drive in drives)
                {
                    try
                    {
                        // Reading the volume label can throw, so each drive is built inside its
                        // own try and a failing drive is skipped.
                        var driveItem = new TreeViewItem
                        {
                            Header = $"{drive.Name} ({drive.VolumeLabel})",
                            Tag = drive.RootDirectory.FullName
                        };
                        
                        // Add a dummy item to show expand arrow
                        driveItem.Items.Add(new TreeViewItem { Header = "Loading..." });
                        driveItem.Expanded += DriveItem_Expanded;
                        
                        FolderTreeView.Items.Add(driveItem);
                    }
                    catch { } // Skip drives we can't read
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading drives: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shared by drive and folder nodes. The single-placeholder check makes loading happen
        /// once: after the first expansion the node holds real children, or none if listing failed,
        /// and later expansions do nothing.
        /// </summary>
        private void DriveItem_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem item && item.Items.Count == 1)
            {
                var firstItem = item.Items[0] as TreeViewItem;
                if (firstItem?.Header.ToString() == "Loading...")
                {
                    item.Items.Clear();
                    LoadSubdirectories(item);
                }
            }
        }

        /// <summary>
        /// Called after the placeholder has been cleared. If the parent cannot be listed, the node
        /// ends up with no children and is not retried.
        /// </summary>
        private void LoadSubdirectories(TreeViewItem parentItem)
        {
            try
            {
                var path = parentItem.Tag?.ToString();
                if (string.IsNullOrEmpty(path)) return;

                // Skips names that start with a dot; the Hidden attribute is not checked. Take
                // runs before OrderBy, so the 50 entries come in GetDirectories order and only
                // those are sorted.
                var directories = Directory.GetDirectories(path)
                    .Where(d => !Path.GetFileName(d).StartsWith(".")) // Hide hidden directories
                    .Take(50) // Limit to avoid performance issues
                    .OrderBy(d => d);

                foreach (var dir in directories)
                {
                    var dirItem = new TreeViewItem
                    {
                        Header = Path.GetFileName(dir),
                        Tag = dir
                    };

                    // Check if directory has subdirectories
                    try
                    {
                        // Each child is listed once more to decide whether it gets a placeholder.
                        // A child that cannot be listed shows no expand arrow.
                        if (Directory.GetDirectories(dir).Length > 0)
                        {
                            dirItem.Items.Add(new TreeViewItem { Header = "Loading..." });
                            dirItem.Expanded += DriveItem_Expanded;
                        }
                    }
                    catch { } // Skip directories we can't access

                    parentItem.Items.Add(dirItem);
                }
            }
            catch
            {
                // Ignore errors for directories we can't access
            }
        }

        private void FolderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem selectedItem)
            {
                // Placeholder items have no Tag, so selecting one keeps the previous path.
                var path = selectedItem.Tag as string;
                if (path != null)
                {
                    SelectedPath = path;
                    SelectedPathTextBox.Text = path;
                }
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please select a folder.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
