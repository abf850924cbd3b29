/*
 * Edits a Room in place, following the same pattern as the outfit editor. The Room is the
 * DataContext, its tags are loaded into RoomTagInputControl and written back on save, a world file
 * path and a Base64 screenshot can be picked, and version management opens with the main view
 * model's DatabaseService.
 */
using System;
using Microsoft.Win32;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.Dialogs;
using System.Windows;
using System.IO;
using System.Linq;

namespace OutfitManager.Views
{
    public partial class EditRoomDialog : Window
    {
        public Room Room { get; }

        /// <summary>
        /// Null tags are passed to the tag control as an empty string, so it starts blank.
        /// </summary>
        public EditRoomDialog(Room room)
        {
            InitializeComponent();
            Room = room;
            DataContext = Room;
            
            // Initialize tag controls
            RoomTagInputControl.SetTagsFromString(Room.Tags ?? string.Empty);
        }

        private void BrowseWorldFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "World files (*.world)|*.world|All files (*.*)|*.*",
                Title = "Select World File"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Only the path is stored. Unlike the outfit editor, saving does not require a
                // path.
                Room.WorldFilePath = openFileDialog.FileName;
            }
        }

        private void SelectScreenshot_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*",
                Title = "Select Screenshot"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var imageBytes = File.ReadAllBytes(openFileDialog.FileName);
                    // Stores the whole image as Base64 on the Room. A read error is shown and
                    // keeps the old screenshot.
                    Room.ScreenshotBase64 = Convert.ToBase64String(imageBytes);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error loading image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ClearScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // An empty string, not null, marks that there is no screenshot.
            Room.ScreenshotBase64 = string.Empty;
        }

        /// <summary>
        /// Only the name is required. Tags are copied from the control after the check, so a failed
        /// check leaves Room.Tags unchanged.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Room.Name))
            {
                MessageBox.Show("Please enter a room name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Update tags from the control
            Room.Tags = RoomTagInputControl.GetTagsString();

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Has the same effect as Cancel_Click.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Unlike the outfit editor, a missing or mistyped DatabaseService gets an error message. A
        /// main window or DataContext of another type still does nothing and shows no message.
        /// </summary>
        private void ManageVersions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the database service from the main window's view model
                if (Application.Current.MainWindow is MainWindow mainWindow && 
                    mainWindow.DataContext is OutfitManager.ViewModels.MainViewModel viewModel)
                {
                    if (viewModel.DatabaseService is DatabaseService databaseService)
                    {
                        var versionsDialog = new ManageRoomVersionsDialog(Room, databaseService);
                        versionsDialog.Owner = this;
                        versionsDialog.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("Database service not available.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening version management: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
