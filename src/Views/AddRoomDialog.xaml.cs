using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using OutfitManager.Models;

namespace OutfitManager.Views
{
    public partial class AddRoomDialog : Window
    {
        /// <summary>
        /// The new room is the DataContext, so the bound fields write into it as the user types.
        /// Check DialogResult before using it.
        /// </summary>
        public Room Room { get; }

        public AddRoomDialog()
        {
            InitializeComponent();
            Room = new Room();
            DataContext = Room;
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
                    Room.ScreenshotBase64 = Convert.ToBase64String(File.ReadAllBytes(openFileDialog.FileName));
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error loading image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ClearScreenshot_Click(object sender, RoutedEventArgs e)
        {
            Room.ScreenshotBase64 = string.Empty;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required.
            if (string.IsNullOrWhiteSpace(Room.Name))
            {
                MessageBox.Show("Please enter a room name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Room.Tags = RoomTagInputControl.GetTagsString();

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
