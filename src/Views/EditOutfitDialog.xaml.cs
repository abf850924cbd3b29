/*
 * Edits an Outfit in place. The constructor makes the passed object the DataContext, copies its
 * tags into TagInputControl and starts an unawaited category load that fills CategoryComboBox and
 * reselects the current category by name. Picking a category writes both CategoryName and
 * CategoryId back to the Outfit. Save_Click checks the name and avatar path, copies the tag
 * control back into Outfit.Tags, and offers to rename the avatar file after the name, category and
 * first two tags before closing with DialogResult true. The screenshot, avatar and version buttons
 * all act on the same Outfit instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.Views;

namespace OutfitManager.Views
{
    public partial class EditOutfitDialog : Window
    {
        /// <summary>
        /// The instance being edited. It is set only in the constructor, so the caller reads the
        /// changes from the object it passed in.
        /// </summary>
        public Outfit Outfit { get; }

        public EditOutfitDialog(Outfit outfit)
        {
            InitializeComponent();
            Outfit = outfit;
            // With the Outfit itself as DataContext, whatever the XAML binds acts on the caller's
            // object, not on a copy.
            DataContext = Outfit;
            
            // Initialize tag controls
            TagInputControl.SetTagsFromString(Outfit.Tags);
            
            // Load categories
            LoadCategoriesAsync();
        }

        /// <summary>
        /// Runs as async void, so the constructor returns and the window can show before the
        /// categories arrive. A failure while loading shows no message.
        /// </summary>
        private async void LoadCategoriesAsync()
        {
            try
            {
                // A fresh service is built here, while ManageVersions_Click takes the one held by
                // the main view model.
                var databaseService = new DatabaseService();
                var categories = await databaseService.GetAllCategoriesAsync();
                
                // Clearing first drops any items declared in XAML, so only database categories are
                // offered, and no entry for "no category" is added here.
                CategoryComboBox.Items.Clear();
                
                // Add categories from database
                if (categories != null && categories.Any())
                {
                    // Items are ordered by SortOrder. Each shows the icon and name but keeps the
                    // Category object in Tag, which the selection handler and the reselect step
                    // below read back.
                    foreach (var category in categories.OrderBy(c => c.SortOrder))
                    {
                        var item = new ComboBoxItem
                        {
                            Content = $"{category.Icon} {category.Name}",
                            Tag = category
                        };
                        CategoryComboBox.Items.Add(item);
                    }
                }
                
                // Set current selection
                if (!string.IsNullOrEmpty(Outfit.CategoryName))
                {
                    // Matches by name, not Id, and takes the first hit. Two categories with the
                    // same name select the first in SortOrder, and a name with no match leaves
                    // nothing selected.
                    var selectedItem = CategoryComboBox.Items.Cast<ComboBoxItem>()
                        .FirstOrDefault(i => ((Category?)i.Tag)?.Name == Outfit.CategoryName);
                    
                    if (selectedItem != null)
                    {
                        CategoryComboBox.SelectedItem = selectedItem;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps CategoryName and CategoryId in step. A real category item sets both, and any other
        /// selection, including no selection, sets both to null.
        /// </summary>
        private void CategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CategoryComboBox.SelectedItem is ComboBoxItem item && item.Tag is Category category)
            {
                // Store both the category name and ID
                Outfit.CategoryName = category.Name;
                Outfit.CategoryId = category.Id;
                return;
            }

            // Handle "None" selection
            Outfit.CategoryName = null;
            Outfit.CategoryId = null;
        }

        /// <summary>
        /// Only the path is stored and the file is not checked here. Save_Click later requires the
        /// path to be non-blank.
        /// </summary>
        private void BrowseAvatarFile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Avatar files (*.avatar)|*.avatar|All files (*.*)|*.*",
                Title = "Select Avatar File"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                Outfit.AvatarFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Overwrites whatever is in Outfit.Name. Errors from building the name are shown in a
        /// message box rather than thrown.
        /// </summary>
        private void SuggestName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var suggestedName = GenerateSuggestedName();
                Outfit.Name = suggestedName;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error generating name suggestion: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a name from the category text and up to three tags, joined with underscores. It
        /// reads Outfit.Tags, which this class copies from TagInputControl only in Save_Click.
        /// Example with no category and Tags "red dress, summer,,(new)": the parts red dress,
        /// summer and (new) join to "red dress_summer_(new)" and are cleaned to
        /// "red_dress_summer_new".
        /// </summary>
        private string GenerateSuggestedName()
        {
            var nameParts = new List<string>();

            // Add category if available
            if (Outfit.Category != null)
            {
                nameParts.Add(Outfit.Category.ToString());
            }

            // Add tag if available
            if (!string.IsNullOrEmpty(Outfit.Tags))
            {
                // Empty pieces are dropped by RemoveEmptyEntries and, after trimming, by the
                // Where, so "a, ,b" yields just a and b.
                var tags = Outfit.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Take(3) // Take first 3 tags
                    .ToArray();
                
                if (tags.Length > 0)
                {
                    nameParts.AddRange(tags);
                }
            }

            // If no parts, use "Custom"
            if (!nameParts.Any())
            {
                // Fallback so the suggested name is never empty.
                nameParts.Add("Custom");
            }

            // Join parts and clean invalid filename characters
            var suggestedName = string.Join("_", nameParts);
            // Only spaces, hyphens and brackets are handled here. Other characters pass through,
            // unlike in CleanFileName, which is used for file names.
            return suggestedName
                .Replace(" ", "_")
                .Replace("-", "_")
                .Replace("(", "")
                .Replace(")", "")
                .Replace("[", "")
                .Replace("]", "");
        }

        /// <summary>
        /// The whole image file is read and kept as Base64 on the Outfit, so the record holds the
        /// image itself rather than a path to it.
        /// </summary>
        private void UploadScreenshot_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*",
                Title = "Select Screenshot"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var imageBytes = System.IO.File.ReadAllBytes(openFileDialog.FileName);
                    Outfit.ScreenshotBase64 = Convert.ToBase64String(imageBytes);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error loading screenshot: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ClearScreenshot_Click(object sender, RoutedEventArgs e)
        {
            // An empty string, not null, marks that there is no screenshot.
            Outfit.ScreenshotBase64 = string.Empty;
        }

        /// <summary>
        /// Borrows the DatabaseService from the main window's MainViewModel. If the main window,
        /// its DataContext or the service is not of the expected type, the click does nothing and
        /// shows no message.
        /// </summary>
        private void ManageVersions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the database service from the main window's view model
                if (Application.Current.MainWindow is MainWindow mainWindow && 
                    mainWindow.DataContext is OutfitManager.ViewModels.MainViewModel viewModel &&
                    viewModel.DatabaseService is DatabaseService databaseService)
                {
                    var versionsDialog = new OutfitManager.Dialogs.ManageVersionsDialog(Outfit, databaseService);
                    // Setting Owner keeps the version dialog over this one, and ShowDialog blocks
                    // until it closes.
                    versionsDialog.Owner = this;
                    versionsDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening Manage Versions dialog: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The order matters: validation runs first, then the tags are copied back so the file name
        /// suggestion sees them, then the rename step runs. Any exception from the rename step
        /// keeps the dialog open without setting DialogResult.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Outfit.Name))
            {
                MessageBox.Show("Please enter an outfit name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(Outfit.AvatarFilePath))
            {
                MessageBox.Show("Please select an avatar file.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Update tags from the control
            Outfit.Tags = TagInputControl.GetTagsString();

            // Check if we need to rename the avatar file based on the outfit name
            try
            {
                // RenameFile reports its own failures, so exceptions caught here come from
                // checking the path and building the name, such as the missing-directory case.
                RenameAvatarFileIfNeeded();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error renaming avatar file: {ex.Message}", "File Rename Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached once the rename prompts have closed, whether the user renamed the file or
            // kept it.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Compares the avatar file name, case-insensitively and without extension, with
        /// GenerateSuggestedFileName. When they differ, it asks before renaming the file in the
        /// same folder with the same extension. If the target already exists, an overwrite prompt
        /// replaces the rename prompt; in both, RenameFile is the first button's action and an
        /// empty action the second. A blank path or a file that no longer exists skips the whole
        /// step.
        /// </summary>
        private void RenameAvatarFileIfNeeded()
        {
            if (string.IsNullOrEmpty(Outfit.AvatarFilePath) || !System.IO.File.Exists(Outfit.AvatarFilePath))
                return;

            var currentDirectory = System.IO.Path.GetDirectoryName(Outfit.AvatarFilePath);
            var currentFileName = System.IO.Path.GetFileNameWithoutExtension(Outfit.AvatarFilePath);
            var currentExtension = System.IO.Path.GetExtension(Outfit.AvatarFilePath);

            // Generate a suggested filename based on the new name
            var suggestedFileName = GenerateSuggestedFileName();

            // Check if the current filename is already matching the suggested pattern
            if (!string.Equals(currentFileName, suggestedFileName, StringComparison.OrdinalIgnoreCase))
            {
                // Check if directory is valid
                if (string.IsNullOrEmpty(currentDirectory))
                {
                    // Thrown so that Save_Click shows the error and the dialog stays open.
                    throw new InvalidOperationException("Cannot determine directory for avatar file.");
                }
                
                var newFilePath = System.IO.Path.Combine(currentDirectory, suggestedFileName + currentExtension);
                
                // Check if target file already exists
                if (System.IO.File.Exists(newFilePath))
                {
                    // Shown instead of the plain rename prompt. The return keeps the second prompt
                    // from also appearing.
                    ShowCustomMessageBox(
                        "File Already Exists",
                        $"A file named '{suggestedFileName}{currentExtension}' already exists.\n\nDo you want to overwrite it?",
                        "Overwrite",
                        "Cancel",
                        () => RenameFile(newFilePath, suggestedFileName, currentExtension),
                        () => { } // Do nothing on cancel
                    );
                    return;
                }

                // Ask user if they want to rename the file
                ShowCustomMessageBox(
                    "Rename Avatar File",
                    $"Would you like to rename the avatar file to:\n\n'{suggestedFileName}{currentExtension}'",
                    "Rename",
                    "Keep Current Name",
                    () => RenameFile(newFilePath, suggestedFileName, currentExtension),
                    () => { } // Do nothing on cancel
                );
            }
        }

        /// <summary>
        /// Moves the file with overwrite set, which the overwrite prompt relies on.
        /// Outfit.AvatarFilePath changes only after the move succeeds, so a failed move keeps the
        /// old path. Failures are shown in a message box and not rethrown, so Save_Click still
        /// closes the dialog.
        /// </summary>
        private void RenameFile(string newFilePath, string suggestedFileName, string currentExtension)
        {
            try
            {
                System.IO.File.Move(Outfit.AvatarFilePath, newFilePath, true);
                Outfit.AvatarFilePath = newFilePath; // Update the outfit's path
                
                ShowCustomMessageBox(
                    "File Renamed",
                    $"Avatar file successfully renamed to:\n\n'{suggestedFileName}{currentExtension}'",
                    "OK",
                    null,
                    () => { }, // Do nothing
                    null
                );
            }
            catch (Exception ex)
            {
                ShowCustomMessageBox(
                    "Rename Failed",
                    $"Failed to rename the file:\n\n{ex.Message}",
                    "OK",
                    null,
                    () => { }, // Do nothing
                    null
                );
            }
        }

        /// <summary>
        /// The box is owned by this dialog and ShowDialog blocks, so callers continue only after it
        /// closes. The notices in RenameFile pass null for the second button's text and action.
        /// </summary>
        private void ShowCustomMessageBox(string title, string message, string? button1Text, string? button2Text, Action button1Action, Action? button2Action)
        {
            var messageBox = new CustomMessageBox(title, message, button1Text, button2Text, button1Action, button2Action)
            {
                Owner = this
            };
            messageBox.ShowDialog();
        }

        /// <summary>
        /// Example: Name "My Outfit", category text Casual and Tags "red, summer, blue" give
        /// "Casual_My Outfit_red_summer". The name and tags go through CleanFileName but the
        /// category text does not, and a category whose text is None is left out.
        /// </summary>
        private string GenerateSuggestedFileName()
        {
            // Start with the outfit name
            var suggestedFileName = CleanFileName(Outfit.Name);
            
            // Add category if available and not "None"
            if (!string.IsNullOrEmpty(Outfit.Category.ToString()) && Outfit.Category.ToString() != "None")
            {
                suggestedFileName = $"{Outfit.Category}_{suggestedFileName}";
            }

            // Add tags if available
            if (!string.IsNullOrEmpty(Outfit.Tags))
            {
                // A tag made only of invalid characters is cleaned to "Outfit" rather than
                // dropped. The Where removes only tags that are empty after trimming.
                var tags = Outfit.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => CleanFileName(t.Trim()))
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Take(2) // Take first 2 tags to keep filename reasonable
                    .ToArray();
                
                if (tags.Length > 0)
                {
                    suggestedFileName += "_" + string.Join("_", tags);
                }
            }

            return suggestedFileName;
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with an underscore, collapses
        /// runs of underscores and trims them from both ends. Example: "a/b??c_" becomes "a_b__c_",
        /// then "a_b_c_", then "a_b_c". Null or empty input returns an empty string, and input that
        /// cleans down to nothing returns "Outfit".
        /// </summary>
        private string CleanFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;

            // Remove or replace invalid filename characters
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            var cleanName = fileName;
            
            foreach (var invalidChar in invalidChars)
            {
                cleanName = cleanName.Replace(invalidChar, '_');
            }

            // Remove multiple consecutive underscores
            while (cleanName.Contains("__"))
            {
                cleanName = cleanName.Replace("__", "_");
            }

            // Trim underscores from start and end
            cleanName = cleanName.Trim('_');

            // Ensure it's not empty
            if (string.IsNullOrEmpty(cleanName))
                cleanName = "Outfit";

            return cleanName;
        }

        /// <summary>
        /// Cancelling does not undo changes the buttons already made to the Outfit, such as a new
        /// screenshot or avatar path.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
