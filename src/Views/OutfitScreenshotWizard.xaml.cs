using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Services;
using OutfitManager.Models;
using OutfitManager.Dialogs;

namespace OutfitManager.Views
{
    public partial class OutfitScreenshotWizard : Window
    {
        private readonly DatabaseService _databaseService;
        private readonly ScreenshotMonitorService _screenshotMonitor;
        private readonly ImageCroppingService _croppingService;
        private readonly string _screenshotFolderPath;

        private int _currentIndex = 0;
        private string? _detectedScreenshotPath;
        private byte[]? _croppedImageBytes;

        /// <summary>
        /// Valid only while _currentIndex is below the list count. After the last Next the index
        /// equals the count, and the window closes instead of reading it.
        /// </summary>
        private Outfit CurrentOutfit => _outfitsNeedingScreenshots[_currentIndex];
        private List<Outfit> _outfitsNeedingScreenshots = new List<Outfit>();

        /// <summary>
        /// Database mode: the outfit list is loaded on Loaded, and the monitor is disposed when the
        /// window closes.
        /// </summary>
        public OutfitScreenshotWizard(DatabaseService databaseService, string screenshotFolderPath)
        {
            InitializeComponent();

            _databaseService = databaseService;
            _screenshotFolderPath = screenshotFolderPath;
            _screenshotMonitor = new ScreenshotMonitorService();
            _croppingService = new ImageCroppingService();

            // Async lambda handler; InitializeAsync catches its own exceptions and closes the
            // window on failure.
            Loaded += async (s, e) => await InitializeAsync();
            Closing += (s, e) => Cleanup();
        }

        /// <summary>
        /// Constructor for demo mode from onboarding - doesn't load from database
        /// </summary>
        public OutfitScreenshotWizard(Outfit demoOutfit, bool isDemoMode = false)
        {
            InitializeComponent();

            // Fields, UI text and handlers below are set only when isDemoMode is true.
            if (isDemoMode)
            {
                // Demo mode - use provided outfit instead of loading from database
                _outfitsNeedingScreenshots = new List<Outfit> { demoOutfit };
                _currentIndex = 0;
                // Demo mode watches a fixed folder under the user's Documents.
                _screenshotFolderPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "3DXChat",
                    "Screenshots"
                );
                _screenshotMonitor = new ScreenshotMonitorService();
                _croppingService = new ImageCroppingService();

                // Update UI for demo mode
                ProgressText.Text = "Demo Mode - Try the Screenshot Wizard!";
                // With a single outfit, the first Next saves it and closes the wizard.
                NextButton.Content = "✓ Complete Demo";

                Loaded += async (s, e) => await InitializeDemoAsync();
                Closing += (s, e) => Cleanup();
            }
        }

        private async Task InitializeAsync()
        {
            try
            {
                if (_databaseService == null)
                {
                    var dialog = new BackupMessageDialog(
                        "Database Connection Error 🔌",
                        "The Screenshot Wizard cannot connect to the database.\n\nPlease restart the application and try again.",
                        BackupMessageDialog.MessageType.Error
                    );
                    dialog.ShowDialog();
                    Close();
                    return;
                }

                // Get all outfits first to check if we have any at all
                var allOutfits = await _databaseService.GetOutfitsAsync();

                // All outfits are read first so an empty database can be told apart from one where
                // every outfit already has a screenshot. The total is used in that message.
                if (allOutfits.Count == 0)
                {
                    var dialog = new BackupMessageDialog(
                        "No Outfits Found 🤔",
                        "No outfits found in the database!\n\nThis means:\n• You need to add some outfits first\n• Or your outfits weren't saved to the database properly\n\nTry adding a new outfit or restarting the app!"
                    );
                    dialog.ShowDialog();
                    Close();
                    return;
                }

                // Get outfits without screenshots
                _outfitsNeedingScreenshots = await (_databaseService?.GetOutfitsWithoutScreenshotsAsync() ?? Task.FromResult(new List<Outfit>()));
                
                if (_outfitsNeedingScreenshots.Count == 0)
                {
                    var dialog = new BackupMessageDialog(
                        "Screenshot Wizard",
                        $"All your {allOutfits.Count} outfits already have screenshots! ✨\n\n" +
                        "The Screenshot Wizard only works with outfits that don't have screenshots yet.\n\n" +
                        "Add new outfits to use this feature!"
                    );
                    dialog.ShowDialog();
                    Close();
                    return;
                }

                // Start monitoring
                if (_screenshotMonitor != null)
                {
                    _screenshotMonitor.ScreenshotDetected += OnScreenshotDetected;
                    // A null folder path is passed as an empty string.
                    _screenshotMonitor.StartMonitoring(_screenshotFolderPath ?? string.Empty);
                }

                // Load categories
                await LoadCategoriesAsync();

                // Load first outfit
                LoadCurrentOutfit();
            }
            catch (Exception ex)
            {
                var dialog = new BackupMessageDialog(
                    "Initialization Error",
                    $"Error initializing Screenshot Wizard:\n\n{ex.Message}\n\nPlease check that the screenshot folder path is correct and that you have the necessary permissions.",
                    BackupMessageDialog.MessageType.Error
                );
                dialog.ShowDialog();
                Close();
            }
        }

        private async Task InitializeDemoAsync()
        {
            try
            {
                // Start monitoring
                if (_screenshotMonitor != null)
                {
                    _screenshotMonitor.ScreenshotDetected += OnScreenshotDetected;
                    _screenshotMonitor.StartMonitoring(_screenshotFolderPath ?? string.Empty);
                }

                // Load categories
                await LoadCategoriesAsync();

                // Load first outfit (the demo outfit)
                LoadCurrentOutfit();
            }
            catch (Exception)
            {
                Close();
            }
        }

        private async Task LoadCategoriesAsync()
        {
            try
            {
                // In demo mode no service was given, so categories come from a new
                // DatabaseService.
                var databaseService = _databaseService ?? new DatabaseService();
                var categories = await databaseService.GetAllCategoriesAsync();
                
                CategoryComboBox.Items.Clear();
                if (categories != null && categories.Any())
                {
                    // Items are ordered by SortOrder. Tag keeps the Category so Next and the name
                    // suggestion can read its Name and Id back.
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
                // If no categories, CategoryComboBox will just be empty
            }
            catch (Exception)
            {
                // Don't fail the whole wizard if categories can't be loaded
            }
        }

        private void LoadCurrentOutfit()
        {
            var outfit = CurrentOutfit;
            
            // Update UI
            OutfitNameText.Text = outfit.Name;
            OutfitNameInput.Text = outfit.Name;
            TagInputControl.SetTagsFromString(outfit.Tags ?? string.Empty);
            
            // Select category; the previous outfit's choice is cleared first
            CategoryComboBox.SelectedItem = null;
            if (!string.IsNullOrEmpty(outfit.CategoryName))
            {
                // Categories are matched by name, not Id. When the outfit has no category or
                // nothing matches, the combo box is left with no selection.
                var categoryItem = CategoryComboBox.Items.Cast<ComboBoxItem>()
                    .FirstOrDefault(i => (i.Tag as Category)?.Name == outfit.CategoryName);
                if (categoryItem != null)
                    CategoryComboBox.SelectedItem = categoryItem;
            }
            
            FavoriteCheckBox.IsChecked = outfit.IsFavorite;
            
            // Update progress
            FolderPathText.Text = $"Monitoring: {_screenshotFolderPath}";
            ProgressText.Text = $"Outfit {_currentIndex + 1} of {_outfitsNeedingScreenshots.Count}";
            // Fraction of outfits already done. Example: index 2 of 5 gives 40. It never shows
            // 100, because the window closes after the last outfit.
            ProgressBar.Value = ((double)_currentIndex / _outfitsNeedingScreenshots.Count) * 100;
            
            // Reset sections
            InstructionSection.Visibility = Visibility.Visible;
            CropSection.Visibility = Visibility.Collapsed;
            MetadataSection.Visibility = Visibility.Collapsed; // Hide metadata section until screenshot is ready
            // Next stays disabled until a crop is applied or skipped for a screenshot of this
            // outfit.
            NextButton.IsEnabled = false;
            BackButton.IsEnabled = _currentIndex > 0;
            
            // Per-outfit screenshot state is cleared, so a new screenshot is needed before this
            // outfit can be saved.
            _detectedScreenshotPath = null;
            _croppedImageBytes = null;
        }

        private void OnScreenshotDetected(object? sender, string filePath)
        {
            // The monitor may raise the event off the UI thread. Invoke runs the handler on the UI
            // thread and blocks the caller until it finishes.
            Dispatcher.Invoke(() =>
            {
                HandleScreenshotDetected(filePath);
            });
        }

        private void HandleScreenshotDetected(string filePath)
        {
            try
            {
                // Load image into cropper
                CropControl.LoadImage(filePath);

                // A later detection that loads replaces the earlier path. Crop, reset and skip all
                // read this field.
                _detectedScreenshotPath = filePath;
                
                // Show crop section AND metadata section at the same time
                InstructionSection.Visibility = Visibility.Collapsed;
                CropSection.Visibility = Visibility.Visible;
                // Metadata is shown together with the cropper so it can be edited before choosing
                // crop or skip.
                MetadataSection.Visibility = Visibility.Visible; // Show metadata right away!
                
                StatusText.Text = "✅ Screenshot detected!";
                
                // Load image into crop control
                CropControl.LoadImage(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not load the screenshot:\n\n{ex.Message}", "Screenshot Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CropControl_CropChanged(object sender, System.Windows.Rect e)
        {
        }

        private async void ApplyCrop_Click(object sender, RoutedEventArgs e)
        {
            // Apply, reset and skip do nothing until a screenshot has been detected.
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            // Show loading for crop processing
            LoadingService.Instance.ShowLoading("Processing image...");

            try
            {
                // The button stays disabled while the crop runs, so a second click cannot start
                // another crop.
                ApplyCropButton.IsEnabled = false;
                ApplyCropButton.Content = "⏳ Processing...";

                var cropRect = CropControl.GetImageSpaceCropRect();

                // Crop the image using the cropping service
                var croppedBytes = await (_croppingService?.CropImageAsync(
                    _detectedScreenshotPath!,
                    cropRect
                ) ?? Task.FromResult(new byte[0]));

                // If cropping throws, this is not reached: Next stays disabled and the previous
                // bytes are kept.
                _croppedImageBytes = croppedBytes;

                // Crop applied - metadata section is now always visible, so just enable Next
                NextButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error cropping the screenshot: {ex.Message}", "Crop Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on failure too, so the button label and the loading overlay are always
                // restored.
                ApplyCropButton.IsEnabled = true;
                ApplyCropButton.Content = "✓ Apply Crop";
                
                // Hide loading
                LoadingService.Instance.HideLoading();
            }
        }

        private void ResetCrop_Click(object sender, RoutedEventArgs e)
        {
            // Reloading the image returns the crop control to its default crop.
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            // Just reset the crop control to default
            CropControl.LoadImage(_detectedScreenshotPath);
        }

        private void SkipCrop_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            // Use original image without cropping
            _croppedImageBytes = File.ReadAllBytes(_detectedScreenshotPath);
            
            // Skip cropping - metadata section is now always visible, so just enable Next
            NextButton.IsEnabled = true;
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while this outfit is saved, so a second click cannot advance twice;
            // LoadCurrentOutfit leaves it disabled for the next outfit.
            NextButton.IsEnabled = false;
            try
            {
                // Convert cropped image bytes to base64
                if (_croppedImageBytes != null)
                {
                    // With no new bytes, the outfit keeps its existing ScreenshotBase64.
                    CurrentOutfit.ScreenshotBase64 = Convert.ToBase64String(_croppedImageBytes);
                }

                // Save metadata
                CurrentOutfit.Name = OutfitNameInput.Text;
                // The name is taken exactly as typed, even when empty.
                CurrentOutfit.Tags = TagInputControl.GetTagsString();
                
                // Get category from ComboBox
                if (CategoryComboBox.SelectedItem is ComboBoxItem selectedItem && 
                    selectedItem.Tag is Category category)
                {
                    CurrentOutfit.CategoryName = category.Name;
                    CurrentOutfit.CategoryId = category.Id;
                }
                else
                {
                    // With no category selected, both the name and the Id are cleared, so the
                    // outfit leaves any category.
                    CurrentOutfit.CategoryName = null;
                    CurrentOutfit.CategoryId = null;
                }
                
                // Every field is set before the rename below, because the suggested file name is
                // built from the name, category and tags assigned here.
                CurrentOutfit.IsFavorite = FavoriteCheckBox.IsChecked == true;

                // Rename avatar file if it has one
                RenameAvatarFileIfNeeded();

                // Save to database
                if (_databaseService != null)
                {
                    // Runs after the rename, so a changed AvatarFilePath is saved along with the
                    // other fields. In demo mode there is no service, and the edits stay only on
                    // the in-memory outfit.
                    await _databaseService.UpdateOutfitAsync(CurrentOutfit);
                }

                // Update progress tracking
                var index = _outfitsNeedingScreenshots.FindIndex(o => o.Id == CurrentOutfit.Id);
                if (index >= 0)
                {
                    _outfitsNeedingScreenshots[index] = CurrentOutfit;
                }

                // Move to next outfit or finish
                _currentIndex++;
                
                // Setting DialogResult requires the window to have been opened with ShowDialog;
                // WPF throws otherwise.
                if (_currentIndex >= _outfitsNeedingScreenshots.Count)
                {
                    // All done!
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // The monitor keeps running; the next detected screenshot goes to this next
                    // outfit.
                    LoadCurrentOutfit();
                }
            }
            catch (Exception ex)
            {
                // The wizard stays on this outfit, so Next can be tried again.
                NextButton.IsEnabled = true;
                MessageBox.Show($"Error saving outfit: {ex.Message}", "Save Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // The previous outfit object still holds the edits Next saved, and it needs a new
            // screenshot before Next can be used again.
            if (_currentIndex > 0)
            {
                _currentIndex--;
                LoadCurrentOutfit();
            }
        }

        private void SuggestName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Generate a suggested name based on outfit data
                var suggestedName = GenerateSuggestedName();
                OutfitNameInput.Text = suggestedName;
            }
            catch (Exception)
            {
                // Silent error handling
            }
        }

        /// <summary>
        /// Built from the current text box, so each press appends the category and tags again.
        /// Example: "Red Dress (v2)", category "Party", tags "summer, beach, red, long" give
        /// "Red_Dress_v2_Party_summer_beach_red".
        /// </summary>
        private string GenerateSuggestedName()
        {
            var parts = new List<string>();
            
            // Start with outfit name if provided
            var outfitName = OutfitNameInput.Text?.Trim();
            if (!string.IsNullOrEmpty(outfitName))
            {
                parts.Add(outfitName);
            }
            
            // Add category if selected
            if (CategoryComboBox.SelectedItem is ComboBoxItem selectedItem && 
                selectedItem.Tag is Category category)
            {
                parts.Add(category.Name);
            }
            
            // Add first few tags
            var tags = TagInputControl.GetTagsString();
            if (!string.IsNullOrEmpty(tags))
            {
                // Empty and blank tags are dropped before the first three are taken.
                var tagList = tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Take(3) // Take first 3 tags
                    .ToArray();
                
                if (tagList.Length > 0)
                {
                    parts.AddRange(tagList);
                }
            }
            
            // If no parts, create a generic name
            if (parts.Count == 0)
            {
                // Used only when the name, category and tags are all empty.
                parts.Add("Custom");
            }
            
            return string.Join("_", parts).Replace(" ", "_").Replace("-", "_").Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "");
        }

        private void RenameAvatarFileIfNeeded()
        {
            // With no path, or a file that no longer exists, there is no prompt and no rename.
            if (string.IsNullOrEmpty(CurrentOutfit.AvatarFilePath) || !File.Exists(CurrentOutfit.AvatarFilePath))
                return;

            try
            {
                var directory = Path.GetDirectoryName(CurrentOutfit.AvatarFilePath);
                var currentFileName = Path.GetFileNameWithoutExtension(CurrentOutfit.AvatarFilePath);
                var extension = Path.GetExtension(CurrentOutfit.AvatarFilePath);
                
                // Uses the values Next has just written to CurrentOutfit.
                var suggestedFileName = GenerateSuggestedFileName();
                
                // Only rename if the suggested name is different
                if (!string.Equals(currentFileName, suggestedFileName, StringComparison.OrdinalIgnoreCase))
                {
                    // Reached only when the names differ ignoring case, so a change in letter case
                    // alone never prompts.
                    if (string.IsNullOrEmpty(directory))
                    {
                        // Caught below and shown as a rename error.
                        throw new InvalidOperationException("Cannot determine directory for avatar file.");
                    }
                    
                    var newFilePath = Path.Combine(directory, suggestedFileName + extension);
                    
                    // Check if new filename already exists
                    if (File.Exists(newFilePath))
                    {
                        var result = MessageBox.Show(
                            $"A file named '{suggestedFileName + extension}' already exists.\n\n" +
                            $"Do you want to overwrite it?",
                            "File Already Exists",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);
                            
                        if (result == MessageBoxResult.Yes)
                        {
                            // Called only after the user agrees, and then overwrites the existing
                            // file.
                            RenameAvatarFile(newFilePath, suggestedFileName, extension);
                        }
                    }
                    else
                    {
                        // Ask user if they want to rename
                        var result = MessageBox.Show(
                            $"Would you like to rename the avatar file to:\n\n'{suggestedFileName + extension}'",
                            "Rename Avatar File",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);
                            
                        if (result == MessageBoxResult.Yes)
                        {
                            RenameAvatarFile(newFilePath, suggestedFileName, extension);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, not rethrown, so Next still saves the outfit.
                MessageBox.Show(
                    $"Error renaming avatar file: {ex.Message}",
                    "File Rename Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Order is category, name, then up to two tags. Example: category "Party", name
        /// "Red/Dress", tags "summer,beach,red" give "Party_Red_Dress_summer_beach". The category,
        /// the name and the tags all go through CleanFileName.
        /// </summary>
        private string GenerateSuggestedFileName()
        {
            // Generate a clean filename based on outfit metadata
            var parts = new List<string>();
            
            // Use outfit name as primary component
            var cleanName = CleanFileName(CurrentOutfit.Name);
            parts.Add(cleanName);
            
            // Add category if available
            if (!string.IsNullOrEmpty(CurrentOutfit.CategoryName))
            {
                parts.Insert(0, CleanFileName(CurrentOutfit.CategoryName));
            }
            
            // Add first few tags if they exist
            if (!string.IsNullOrEmpty(CurrentOutfit.Tags))
            {
                var tags = CurrentOutfit.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => CleanFileName(t.Trim()))
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Take(2) // Take first 2 tags
                    .ToArray();
                
                if (tags.Length > 0)
                {
                    parts.AddRange(tags);
                }
            }
            
            return string.Join("_", parts);
        }

        /// <summary>
        /// Each character from Path.GetInvalidFileNameChars becomes '_'. Null or empty input gives
        /// an empty string.
        /// </summary>
        private string CleanFileName(string? fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return string.Empty;
            
            // Remove invalid characters
            var invalidChars = Path.GetInvalidFileNameChars();
            var cleanName = fileName;
            foreach (var c in invalidChars)
            {
                cleanName = cleanName.Replace(c, '_');
            }
            
            return cleanName;
        }

        /// <summary>
        /// AvatarFilePath changes only after the move succeeds. On failure the outfit keeps its old
        /// path.
        /// </summary>
        private void RenameAvatarFile(string newFilePath, string suggestedFileName, string currentExtension)
        {
            try
            {
                // Rename the file, replacing an existing one the user agreed to overwrite
                File.Move(CurrentOutfit.AvatarFilePath, newFilePath, true);

                // Update the outfit's file path
                CurrentOutfit.AvatarFilePath = newFilePath;

                MessageBox.Show(
                    $"Avatar file successfully renamed to:\n\n'{suggestedFileName + currentExtension}'",
                    "File Renamed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to rename the file:\n\n{ex.Message}",
                    "Rename Failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Cleanup()
        {
            // Disposing the monitor ends detections for this window; every close path reaches this
            // through the Closing handler.
            _screenshotMonitor?.Dispose();
        }
    }
}
