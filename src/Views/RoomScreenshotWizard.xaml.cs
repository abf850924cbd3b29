/*
 * Walks the user through each room the database reports as lacking a screenshot, one room at a
 * time, indexed by _currentIndex into a list loaded when the window loads. A
 * ScreenshotMonitorService watches the given folder, and each detected file is passed to the UI
 * thread, loaded into the crop control, and the crop and metadata sections are shown. Cropping
 * through ImageCroppingService, or skipping the crop, fills _croppedImageBytes and enables Next.
 * Next stores those bytes as Base64 together with the edited name, tags, category and favorite
 * flag, saves the room and moves on, closing with DialogResult true after the last room. Closing
 * the window in any way disposes the monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.Views
{
    /// <summary>
    /// Wizard to guide users through creating room screenshots and metadata
    /// </summary>
    public partial class RoomScreenshotWizard : Window
    {
        private readonly DatabaseService _databaseService;
        private readonly ScreenshotMonitorService _screenshotMonitor;
        private readonly ImageCroppingService _croppingService;
        /// <summary>
        /// Rooms to process in order; empty until InitializeAsync replaces it with the database
        /// result.
        /// </summary>
        private List<Room> _roomsNeedingScreenshots = new();
        /// <summary>
        /// Position in _roomsNeedingScreenshots: Next_Click raises it, Back_Click lowers it, and
        /// CurrentRoom and LoadCurrentRoom read it.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Path of the screenshot now in the crop control; null means Apply, Reset and Skip do
        /// nothing.
        /// </summary>
        private string? _detectedScreenshotPath;
        /// <summary>
        /// Bytes to store for the current room, set either by a crop or by Skip; Next_Click writes
        /// them only when they are not null.
        /// </summary>
        private byte[]? _croppedImageBytes;
        private readonly string _screenshotFolderPath;

        /// <summary>
        /// Valid only once InitializeAsync has loaded at least one room; an empty list or an index
        /// past the end throws here.
        /// </summary>
        private Room CurrentRoom => _roomsNeedingScreenshots[_currentIndex];

        public RoomScreenshotWizard(DatabaseService databaseService, string screenshotFolderPath)
        {
            InitializeComponent();

            _databaseService = databaseService;
            _screenshotFolderPath = screenshotFolderPath;
            _screenshotMonitor = new ScreenshotMonitorService();
            _croppingService = new ImageCroppingService();

            // Rooms are loaded when the window loads rather than in the constructor;
            // InitializeAsync catches its own exceptions, so none escape this async lambda.
            Loaded += async (s, e) => await InitializeAsync();
            Closing += (s, e) => Cleanup();
        }

        private async System.Threading.Tasks.Task InitializeAsync()
        {
            try
            {
                // Get rooms without screenshots
                _roomsNeedingScreenshots = await _databaseService.GetRoomsWithoutScreenshotsAsync();

                // With nothing to do, the window closes before the monitor is subscribed or
                // started, leaving DialogResult unset.
                if (_roomsNeedingScreenshots.Count == 0)
                {
                    Close();
                    return;
                }

                // Start monitoring
                _screenshotMonitor.ScreenshotDetected += OnScreenshotDetected;
                _screenshotMonitor.StartMonitoring(_screenshotFolderPath);

                // Initialize categories
                CategoryComboBox.ItemsSource = Enum.GetValues(typeof(RoomCategory));

                // Load first room
                LoadCurrentRoom();
            }
            catch (Exception)
            {
                // Any failure while loading closes the wizard without a message.
                Close();
            }
        }

        /// <summary>
        /// Resets the window to the instruction step for the room at _currentIndex. The bar counts
        /// rooms finished before this one: with 4 rooms, index 0 shows "Room 1 of 4" at 0% and
        /// index 3 shows "Room 4 of 4" at 75%.
        /// </summary>
        private void LoadCurrentRoom()
        {
            var room = CurrentRoom;

            // Update UI
            RoomNameText.Text = room.Name;
            RoomNameInput.Text = room.Name;
            TagInputControl.SetTagsFromString(room.Tags ?? string.Empty);
            CategoryComboBox.SelectedItem = room.Category;
            FavoriteCheckBox.IsChecked = room.IsFavorite;
            FolderPathText.Text = $"Monitoring: {_screenshotFolderPath}";
            ProgressText.Text = $"Room {_currentIndex + 1} of {_roomsNeedingScreenshots.Count}";
            ProgressBar.Value = ((double)_currentIndex / _roomsNeedingScreenshots.Count) * 100;

            // Reset UI state
            InstructionSection.Visibility = Visibility.Visible;
            CropSection.Visibility = Visibility.Collapsed;
            MetadataSection.Visibility = Visibility.Collapsed;
            // Next stays off until a crop or skip produces bytes for this room.
            NextButton.IsEnabled = false;
            BackButton.IsEnabled = _currentIndex > 0;

            // Clearing both means a screenshot or crop made for another room is never saved to
            // this one, including after Back.
            _detectedScreenshotPath = null;
            _croppedImageBytes = null;
        }

        private void OnScreenshotDetected(object? sender, string filePath)
        {
            // The monitor event may be raised off the UI thread; Invoke runs the handler on the UI
            // thread and blocks the raising thread until it returns.
            Dispatcher.Invoke(() => HandleScreenshotDetected(filePath));
        }

        private void HandleScreenshotDetected(string filePath)
        {
            try
            {
                // Load image into crop control
                CropControl.LoadImage(filePath);

                // Kept only once the image has loaded, so a failed detection leaves the earlier one
                _detectedScreenshotPath = filePath;

                // Switch to crop section
                InstructionSection.Visibility = Visibility.Collapsed;
                CropSection.Visibility = Visibility.Visible;
                MetadataSection.Visibility = Visibility.Visible;

                StatusText.Text = "✅ Screenshot detected!";
                CropControl.LoadImage(filePath);
            }
            catch (Exception ex)
            {
                // On failure the sections stay as they were, so the user keeps waiting for another
                // screenshot.
                MessageBox.Show($"Could not load the screenshot:\n\n{ex.Message}", "Screenshot Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CropControl_CropChanged(object sender, Rect e)
        {
        }

        /// <summary>
        /// Crops the detected screenshot, and the result replaces any bytes an earlier crop or skip
        /// produced for this room.
        /// </summary>
        private async void ApplyCrop_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            // Show loading for cropping operation
            LoadingService.Instance.ShowLoading("Processing image...");
            
            try
            {
                ApplyCropButton.IsEnabled = false;
                ApplyCropButton.Content = "⏳ Processing...";

                // Get the crop rectangle in actual image coordinates
                var cropRect = CropControl.GetImageSpaceCropRect();

                // Crop the image
                _croppedImageBytes = await _croppingService.CropImageAsync(_detectedScreenshotPath, cropRect);

                // Enable Next button
                NextButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error cropping the screenshot: {ex.Message}", "Crop Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and failure alike; after a failed crop, _croppedImageBytes and
                // the Next button keep their earlier state.
                ApplyCropButton.IsEnabled = true;
                ApplyCropButton.Content = "✓ Apply Crop";
                LoadingService.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reloads the same file to discard the current selection; bytes already produced by Apply
        /// or Skip are kept, so Next stays enabled.
        /// </summary>
        private void ResetCrop_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            CropControl.LoadImage(_detectedScreenshotPath);
        }

        /// <summary>
        /// Stores the whole file unchanged, without going through the cropping service.
        /// </summary>
        private void SkipCrop_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_detectedScreenshotPath))
                return;

            // Use original screenshot without cropping
            _croppedImageBytes = File.ReadAllBytes(_detectedScreenshotPath);
            NextButton.IsEnabled = true;
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while this room is saved, so a second click cannot advance twice;
            // LoadCurrentRoom leaves it disabled for the next room.
            NextButton.IsEnabled = false;
            try
            {
                // Save cropped screenshot if available
                if (_croppedImageBytes != null)
                {
                    CurrentRoom.ScreenshotBase64 = Convert.ToBase64String(_croppedImageBytes);
                }

                // Update room metadata
                CurrentRoom.Name = RoomNameInput.Text;
                CurrentRoom.Tags = TagInputControl.GetTagsString();
                // With no category selected this cast throws. Name and Tags are already written to
                // the in-memory room, and the catch keeps the wizard on this room unsaved and tells
                // the user.
                CurrentRoom.Category = (RoomCategory)CategoryComboBox.SelectedItem;
                CurrentRoom.IsFavorite = FavoriteCheckBox.IsChecked ?? false;

                // Save to database
                await _databaseService.UpdateRoomAsync(CurrentRoom);

                // Update our cached list with the saved room data
                var index = _roomsNeedingScreenshots.FindIndex(r => r.Id == CurrentRoom.Id);
                if (index >= 0)
                {
                    _roomsNeedingScreenshots[index] = CurrentRoom;
                }

                // Move to next room
                _currentIndex++;

                if (_currentIndex >= _roomsNeedingScreenshots.Count)
                {
                    // All done!
                    DialogResult = true;
                    Close();
                }
                else
                {
                    LoadCurrentRoom();
                }
            }
            catch (Exception ex)
            {
                // Turned back on so the user can fix the input and retry the same room.
                NextButton.IsEnabled = true;
                MessageBox.Show($"Error saving room: {ex.Message}", "Save Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the previous room from the in-memory list, which holds any edits already saved,
        /// and clears the screenshot state for it.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (_currentIndex > 0)
            {
                _currentIndex--;
                LoadCurrentRoom();
            }
        }

        /// <summary>
        /// Any exception is ignored and the name box keeps its text.
        /// </summary>
        private void SuggestName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var suggestedName = GenerateSuggestedName();
                RoomNameInput.Text = suggestedName;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the name from the current name, the selected category and at most 3 tags, joined
        /// by underscores, then turns spaces and hyphens into underscores and drops brackets. For
        /// example, name "Sky (Loft)" with no category and tags "cozy" and "modern-art" gives
        /// "Sky_Loft_cozy_modern_art". Because the current text is the first part, each further
        /// click appends the category and tags again.
        /// </summary>
        private string GenerateSuggestedName()
        {
            var nameParts = new List<string>();

            // Add current name if available
            if (!string.IsNullOrWhiteSpace(RoomNameInput.Text))
            {
                nameParts.Add(RoomNameInput.Text.Trim());
            }

            // Add category if selected
            if (CategoryComboBox.SelectedItem is RoomCategory category)
            {
                nameParts.Add(category.ToString());
            }

            // Add tags if available (take first 2-3 tags)
            var tags = TagInputControl.GetTagsString();
            if (!string.IsNullOrEmpty(tags))
            {
                var tagArray = tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Take(3) // Take max 3 tags to avoid overly long names
                    .ToArray();

                if (tagArray.Length > 0)
                {
                    nameParts.AddRange(tagArray);
                }
            }

            // If no parts, use a generic fallback
            if (nameParts.Count == 0)
            {
                // Used only when name, category and tags are all empty, so the result is never
                // empty.
                nameParts.Add("Custom");
            }

            // Join parts with underscore and sanitize
            return string.Join("_", nameParts)
                .Replace(" ", "_")
                .Replace("-", "_")
                .Replace("(", string.Empty)
                .Replace(")", string.Empty)
                .Replace("[", string.Empty)
                .Replace("]", string.Empty);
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
            // Runs on every close, including the early close in InitializeAsync.
            _screenshotMonitor?.Dispose();
        }
    }
}
