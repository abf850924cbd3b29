/*
 * Lets the user fill in a new Outfit for a given avatar, with the window's DataContext set to that
 * Outfit. The constructor seeds the avatar path, loads the tag control from Outfit.Tags and starts
 * loading categories without waiting for them. Choosing a category writes its name and id onto the
 * Outfit, and the file pickers set the avatar path or a Base64 screenshot. Add_Click checks the
 * name and the avatar path, copies the tags back from the tag control and closes with DialogResult
 * true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.Views
{
    public partial class AddOutfitDialog : Window
    {
        private readonly Avatar _avatar;
        /// <summary>
        /// Created in the constructor and changed in place as the user picks a category or files,
        /// so those changes remain even on cancel; only DialogResult tells the caller whether to
        /// keep it.
        /// </summary>
        public Outfit Outfit { get; }

        public AddOutfitDialog(Avatar avatar)
        {
            InitializeComponent();
            _avatar = avatar;
            Outfit = new Outfit
            {
                AvatarFilePath = avatar.AvatarFilePath,
            };
            DataContext = Outfit;
            
            // Initialize tag control
            TagInputControl.SetTagsFromString(Outfit.Tags);
            
            // Load categories
            LoadCategoriesAsync();
        }

        /// <summary>
        /// Any exception, including one partway through the loop, is swallowed and leaves the combo
        /// empty or partly filled.
        /// </summary>
        private async void LoadCategoriesAsync()
        {
            try
            {
                var dbService = new DatabaseService();
                var categories = await dbService.GetAllCategoriesAsync();
                
                CategoryComboBox.Items.Clear();
                
                if (categories != null && categories.Any())
                {
                    // Sort by SortOrder property
                    var sortedCategories = categories.OrderBy(c => c.SortOrder).ToList();
                    foreach (var category in sortedCategories)
                    {
                        // Each item keeps the Category object in Tag, so the selection handler can
                        // recover both its Name and its Id.
                        var item = new ComboBoxItem
                        {
                            Content = $"{category.Icon} {category.Name}",
                            Tag = category
                        };
                        CategoryComboBox.Items.Add(item);
                    }
                }
                
                // Select current category if set
                if (!string.IsNullOrEmpty(Outfit.CategoryName))
                {
                    var selectedItem = CategoryComboBox.Items.Cast<ComboBoxItem>()
                        .FirstOrDefault(i => (i.Tag as Category)?.Name == Outfit.CategoryName);
                    if (selectedItem != null)
                    {
                        CategoryComboBox.SelectedItem = selectedItem;
                    }
                }
            }
            catch (Exception)
            {
                // Silently fail if categories can't be loaded
            }
        }

        private void CategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection that is not a Category-tagged item, including a cleared selection,
            // resets both fields together, so name and id always come from the same category.
            if (CategoryComboBox.SelectedItem is ComboBoxItem selectedItem && selectedItem.Tag is Category category)
            {
                Outfit.CategoryName = category.Name;
                Outfit.CategoryId = category.Id;
            }
            else
            {
                Outfit.CategoryName = null;
                Outfit.CategoryId = null;
            }
        }

        /// <summary>
        /// Replaces the path that came from the avatar; cancelling the picker leaves it unchanged.
        /// </summary>
        private void BrowseAvatarFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Avatar files (*.avatar)|*.avatar|All files (*.*)|*.*",
                Title = "Select Avatar File"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                Outfit.AvatarFilePath = openFileDialog.FileName;
            }
        }

        private void SelectScreenshot_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*",
                Title = "Select Screenshot"
            };

            // The whole file is read into memory and stored as Base64, so a 3000-byte image
            // becomes a 4000-character string. A read error is reported and the previous
            // screenshot is kept.
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var imageBytes = System.IO.File.ReadAllBytes(openFileDialog.FileName);
                    Outfit.ScreenshotBase64 = Convert.ToBase64String(imageBytes);
                }
                catch (Exception ex)
                {
                    ShowCustomMessageBox("Error", $"Error loading image: {ex.Message}", "OK", null, null, null);
                }
            }
        }

        private void ClearScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // An empty string, not null, marks that there is no screenshot.
            Outfit.ScreenshotBase64 = string.Empty;
        }


        /// <summary>
        /// The name is checked before the avatar path, and tags are copied from the control only on
        /// a successful Add, so on cancel Outfit.Tags keeps its earlier value.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Outfit.Name))
            {
                ShowCustomMessageBox("Validation Error", "Please enter an outfit name.", "OK", null, null, null);
                return;
            }

            if (string.IsNullOrWhiteSpace(Outfit.AvatarFilePath))
            {
                ShowCustomMessageBox("Validation Error", "Please select an avatar file.", "OK", null, null, null);
                return;
            }

            // Get tags from TagInputControl
            Outfit.Tags = TagInputControl.GetTagsString();

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Closing through the window's own button returns false, the same as Cancel.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// Shows the message modally with this window as owner, so it stays in front of the dialog
        /// until dismissed.
        /// </summary>
        private void ShowCustomMessageBox(string title, string message, string button1Text, string button2Text, Action button1Action, Action button2Action)
        {
            var dialog = new CustomMessageBox(title, message, button1Text, button2Text, button1Action, button2Action);
            dialog.Owner = this;
            dialog.ShowDialog();
        }
    }
}
