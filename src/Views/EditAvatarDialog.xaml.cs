/*
 * Dialog whose DataContext is the Avatar passed in, so its bindings and both browse buttons write
 * straight into the caller's object. Save closes with a true result only when Name is not blank,
 * and Cancel closes with false. Because the object is edited directly, nothing here restores its
 * earlier values on Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Models;

namespace OutfitManager.Views
{
    public partial class EditAvatarDialog : Window
    {
        public Avatar Avatar { get; }

        public EditAvatarDialog(Avatar avatar)
        {
            InitializeComponent();
            Avatar = avatar;
            DataContext = Avatar;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Null, empty or whitespace-only names fail; the warning is shown and the dialog stays
            // open with no DialogResult set.
            if (string.IsNullOrWhiteSpace(Avatar.Name))
            {
                MessageBox.Show(
                    "Please enter an avatar name.",
                    "Validation Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BrowseOutfitFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One folder at most can be picked; cancelling leaves OutfitFolderPath unchanged.
                var dialog = new Microsoft.Win32.OpenFolderDialog
                {
                    Title = $"Select Outfit Folder for {Avatar.Name}",
                    Multiselect = false
                };

                if (dialog.ShowDialog() == true)
                {
                    Avatar.OutfitFolderPath = dialog.FolderName;
                }
            }
            catch (Exception ex)
            {
                // Any failure while showing or reading the picker is reported in a message box
                // instead of escaping the click handler.
                MessageBox.Show(
                    $"Error selecting folder: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BrowseAvatarImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = $"Select Avatar Image for {Avatar.Name}",
                    Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*",
                    Multiselect = false
                };

                // Cancelling keeps the current AvatarImagePath; a chosen file's full path replaces
                // it.
                if (dialog.ShowDialog() == true)
                {
                    Avatar.AvatarImagePath = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error selecting image: {ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
