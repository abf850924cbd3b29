/*
 * A modal dialog that fills in a new Avatar bound as its DataContext, so the XAML bindings write
 * name and paths straight onto that object. The browse buttons set the outfit folder and image
 * path on the same instance. Add closes with a true result only when the name is not blank. The
 * caller reads the Avatar property after ShowDialog returns true.
 */
using OutfitManager.Models;
using System;
using System.Windows;

namespace OutfitManager.Views
{
    public partial class AddAvatarDialog : Window
    {
        public Avatar Avatar { get; }

        public AddAvatarDialog()
        {
            InitializeComponent();

            // The Avatar is created before DataContext is set, so the bindings and the public
            // Avatar property refer to the same object.
            Avatar = new Avatar();
            DataContext = Avatar;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // A name of only spaces, such as "  ", is rejected here. The dialog stays open so the
            // user can correct it.
            if (string.IsNullOrWhiteSpace(Avatar.Name))
            {
                MessageBox.Show("Please enter an avatar name.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The true result is what ShowDialog returns to the caller and tells it to keep
            // Avatar.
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
                // The title uses the current name, which is still empty if the user browses before
                // typing one.
                var dialog = new Microsoft.Win32.OpenFolderDialog
                {
                    Title = $"Select Outfit Folder for {Avatar.Name}",
                    Multiselect = false
                };

                // ShowDialog returns a nullable bool, and only true means a folder was confirmed.
                // On cancel the earlier path is kept.
                if (dialog.ShowDialog() == true)
                {
                    Avatar.OutfitFolderPath = dialog.FolderName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error selecting folder: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BrowseAvatarImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The filter has two entries, common image types first and then all files. The
                // image filter is the default.
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = $"Select Avatar Image for {Avatar.Name}",
                    Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*",
                    Multiselect = false
                };

                if (dialog.ShowDialog() == true)
                {
                    Avatar.AvatarImagePath = dialog.FileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error selecting image: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
