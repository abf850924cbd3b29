/*
 * Runs a modal settings window that edits a copy of the program's settings, which is bound as the
 * data context, and lets the user pick and scan an avatar folder and a room folder. An avatar scan
 * goes through FolderScanService against the shared outfit collection. Newly found outfits are
 * handed back through NewOutfits. A room scan is done in this class and adds rooms straight into
 * the shared room collection. StoreSettings copies the edited fields to the caller's settings
 * object and then runs the supplied callback to persist them; Save, Close, an avatar scan that
 * imports files, and Reset Confirmations all reach it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using OutfitManager.Models;
using OutfitManager.Services;
using Microsoft.Win32;

namespace OutfitManager.Views
{
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// Created per dialog and used only for the avatar scan, since rooms are scanned by this
        /// class itself.
        /// </summary>
        private readonly FolderScanService _folderScanService;
        /// <summary>
        /// The program's shared outfits, passed to the scanner so it can tell existing files from
        /// new ones; this class never adds to it, and new outfits go to NewOutfits instead.
        /// </summary>
        private readonly ObservableCollection<Outfit> _allOutfits;
        /// <summary>
        /// Shared with the caller; a room scan appends to it directly, so imported rooms appear
        /// there at once.
        /// </summary>
        private readonly ObservableCollection<Room> _allRooms;
        /// <summary>
        /// Read only to show the event count.
        /// </summary>
        private readonly ObservableCollection<Event> _allEvents;
        /// <summary>
        /// The caller's own settings object; only StoreSettings and Reset Confirmations write to
        /// it.
        /// </summary>
        private readonly Settings _currentSettings;
        /// <summary>
        /// Callback that persists the caller's settings; StoreSettings invokes it after the fields
        /// are copied.
        /// </summary>
        private readonly Action _storeSettings;

        /// <summary>
        /// The working copy the window binds to; the browse and scan handlers change this, not the
        /// caller's object.
        /// </summary>
        public Settings Settings { get; }
        /// <summary>
        /// Filled only by an avatar scan that imports new files; these outfits are not added to the
        /// shared collection here, so this is the only place they are handed back.
        /// </summary>
        public ObservableCollection<Outfit> NewOutfits { get; } = new ObservableCollection<Outfit>();

        public SettingsDialog(Settings currentSettings, ObservableCollection<Outfit> allOutfits, 
                             ObservableCollection<Room> allRooms, ObservableCollection<Event> allEvents, Action storeSettings)
        {
            // Must run first so that the named text blocks used by DisplayDatabaseInfo exist.
            InitializeComponent();
            _folderScanService = new FolderScanService();
            _allOutfits = allOutfits;
            _allRooms = allRooms;
            _allEvents = allEvents;
            _currentSettings = currentSettings;
            _storeSettings = storeSettings;
            
            // Works on a copy of the incoming settings so edits made here do not reach the
            // caller's object until Save, Close or Reset Confirmations copy the four folder and
            // auto-scan fields and the last scan time back and store the caller's settings.
            Settings = new Settings
            {
                DefaultAvatarFolder = currentSettings.DefaultAvatarFolder,
                DefaultRoomFolder = currentSettings.DefaultRoomFolder,
                AutoScanOnStartup = currentSettings.AutoScanOnStartup,
                AutoScanRoomsOnStartup = currentSettings.AutoScanRoomsOnStartup,
                LastScanTime = currentSettings.LastScanTime
            };

            // Bindings in the window resolve against the copy, so edits made there change only the
            // copy.
            DataContext = Settings;
            
            // Display database folder info
            DisplayDatabaseInfo();
        }

        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Title = "Select Avatar Folder",
                    Multiselect = false
                };

                // ShowDialog returns true only when a folder was chosen, so cancelling the picker
                // keeps the previous folder.
                if (dialog.ShowDialog() == true)
                {
                    Settings.DefaultAvatarFolder = dialog.FolderName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error selecting folder: {ex.Message}", "Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ScanFolder_Click(object sender, RoutedEventArgs e)
        {
            // Both checks run before scanning, so an empty or missing folder produces a message
            // instead of an exception from the scanner.
            if (string.IsNullOrEmpty(Settings.DefaultAvatarFolder))
            {
                MessageBox.Show("Please select a folder first.", "No Folder Selected", 
                              MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!Directory.Exists(Settings.DefaultAvatarFolder))
            {
                MessageBox.Show("The selected folder does not exist.", "Folder Not Found", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // A LastScanTime that was never set holds DateTime.MinValue and is passed as null,
                // so the scanner gets no previous scan time instead of the year-one date.
                var scanResult = _folderScanService.ScanFolderForAvatarFiles(
                    Settings.DefaultAvatarFolder, _allOutfits, Settings.LastScanTime == DateTime.MinValue ? (DateTime?)null : Settings.LastScanTime);

                var message = $"Scan completed!\n\n" +
                             $"Found {scanResult.TotalFilesFound} .avatar files\n" +
                             $"Imported {scanResult.NewFilesImported} new outfits\n" +
                             $"Updated {scanResult.ModifiedFilesUpdated} modified outfits\n" +
                             $"Skipped {scanResult.SkippedFiles.Count} existing files";

                // LastScanTime is stamped only when the scanner reports changes, so a scan that
                // finds nothing keeps the earlier time.
                if (scanResult.HasChanges)
                {
                    Settings.LastScanTime = DateTime.Now;
                    
                    // Add the new outfits to the NewOutfits collection so they can be imported immediately
                    if (scanResult.NewFilesImported > 0)
                    {
                        message += "\n\nNew outfits added:\n";
                        // The message lists at most five names; with eight imported files it shows
                        // five names and then "... and 3 more".
                        foreach (var file in scanResult.ImportedFiles.Take(5))
                        {
                            message += $"• {System.IO.Path.GetFileName(file)}\n";
                        }
                        if (scanResult.ImportedFiles.Count > 5)
                        {
                            message += $"• ... and {scanResult.ImportedFiles.Count - 5} more";
                        }
                        
                        // Create outfit objects for the imported files
                        foreach (var importedFile in scanResult.ImportedFiles)
                        {
                            // A file whose outfit cannot be built comes back as null and is left
                            // out, so NewOutfits can hold fewer items than the import count.
                            var outfit = CreateOutfitFromFile(importedFile);
                            if (outfit != null)
                            {
                                NewOutfits.Add(outfit);
                            }
                        }
                        
                        // Set DialogResult to true to signal that changes were made; it closes the
                        // dialog, so the folder scanned is stored first
                        SaveSettings();
                        // Setting DialogResult needs the window to have been opened with
                        // ShowDialog; the results message below is still shown afterwards.
                        DialogResult = true;
                    }
                }

                // Shown for every scan that completes, whether or not anything changed.
                MessageBox.Show(message, "Folder Scan Results", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Exceptions from the scanner, from building outfits or from setting DialogResult
                // all end here, and the settings stay as they were unless SaveSettings already
                // ran.
                MessageBox.Show($"Error scanning folder: {ex.Message}", "Scan Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BrowseRoomFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Title = "Select Room Folder",
                    Multiselect = false
                };

                if (dialog.ShowDialog() == true)
                {
                    Settings.DefaultRoomFolder = dialog.FolderName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error selecting folder: {ex.Message}", "Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ScanRoomFolder_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.DefaultRoomFolder))
            {
                MessageBox.Show("Please select a room folder first.", "No Folder Selected", 
                              MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!Directory.Exists(Settings.DefaultRoomFolder))
            {
                MessageBox.Show("The selected folder does not exist.", "Folder Not Found", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Scan for .world files in the selected folder
                var scanResult = ScanRoomFolderForWorldFiles(Settings.DefaultRoomFolder);
                var message = $"Scan completed!\n\n" +
                             $"Found {scanResult.TotalFilesFound} .world files\n" +
                             $"Imported {scanResult.NewFilesImported} new rooms\n" +
                             $"Skipped {scanResult.SkippedFiles.Count} existing files";

                // The list of new rooms follows the same five-name limit as the avatar scan.
                if (scanResult.NewFilesImported > 0)
                {
                    message += "\n\nNew rooms added:\n";
                    foreach (var file in scanResult.ImportedFiles.Take(5))
                    {
                        message += $"• {System.IO.Path.GetFileName(file)}\n";
                    }
                    if (scanResult.ImportedFiles.Count > 5)
                    {
                        message += $"• ... and {scanResult.ImportedFiles.Count - 5} more";
                    }
                }

                // Unlike the avatar scan, this neither stamps LastScanTime nor stores the settings
                // nor closes the dialog.
                MessageBox.Show(message, "Folder Scan Results", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error scanning folder: {ex.Message}", "Scan Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Searches the folder and all its subfolders for .world files and imports each one whose
        /// path is not already held by a room.
        /// </summary>
        private FolderScanResult ScanRoomFolderForWorldFiles(string folderPath)
        {
            var result = new FolderScanResult();
            var files = Directory.GetFiles(folderPath, "*.world", SearchOption.AllDirectories);
            result.TotalFilesFound = files.Length;

            // Paths are compared after invariant lower-casing, so C:\Rooms\A.world and
            // c:\rooms\a.world count as the same file; a room without a path adds a null entry
            // that no file matches.
            var existingPaths = _allRooms.Select(r => r.WorldFilePath?.ToLowerInvariant()).ToHashSet();

            foreach (var file in files)
            {
                // The set is built once before the loop; GetFiles returns each path once, so no
                // file is imported twice in one scan.
                if (existingPaths.Contains(file.ToLowerInvariant()))
                {
                    result.SkippedFiles.Add(file);
                    continue;
                }

                // A null room is neither counted nor listed, so NewFilesImported counts only rooms
                // actually added.
                var room = CreateRoomFromFile(file);
                if (room != null)
                {
                    _allRooms.Add(room);
                    result.ImportedFiles.Add(file);
                    // TotalFilesFound equals skipped plus imported unless CreateRoomFromFile
                    // returned null for some file.
                    result.NewFilesImported++;
                }
            }

            return result;
        }

        private Room? CreateRoomFromFile(string filePath)
        {
            try
            {
                // The room is named after the file without folder or extension, so Beach
                // House.world becomes Beach House; each room starts as a non-favourite Home room
                // with no tags or screenshot.
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                return new Room
                {
                    Name = fileName,
                    Category = RoomCategory.Home,
                    Tags = string.Empty,
                    WorldFilePath = filePath,
                    ScreenshotBase64 = string.Empty,
                    IsFavorite = false,
                    DateAdded = DateTime.Now
                };
            }
            catch (Exception)
            {
                // Any failure yields null, which the scan loop skips.
                return null;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settings are stored before DialogResult is set, so a failure while storing shows
                // the error and keeps the dialog open.
                StoreSettings();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Save Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without saving leaves the settings as they were, though rooms already
            // added by a room scan stay in the shared collection.
            DialogResult = false;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Save settings when closing to persist any changes
            SaveSettings();
            // Unlike Save, no DialogResult is set, so the caller's ShowDialog returns false even
            // though the settings were stored.
            Close();
        }

        /// <summary>
        /// Wraps StoreSettings so that a failure is reported in a message box rather than thrown,
        /// letting the calling handler carry on.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                StoreSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Error", 
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only the fields this dialog shows, and the last scan time its scan sets, reach the
        /// program's settings, which are then stored in settings.json and the database.
        /// </summary>
        private void StoreSettings()
        {
            _currentSettings.DefaultAvatarFolder = Settings.DefaultAvatarFolder;
            _currentSettings.DefaultRoomFolder = Settings.DefaultRoomFolder;
            _currentSettings.AutoScanOnStartup = Settings.AutoScanOnStartup;
            _currentSettings.AutoScanRoomsOnStartup = Settings.AutoScanRoomsOnStartup;
            _currentSettings.LastScanTime = Settings.LastScanTime;
            // Runs only after all five fields are copied, so the callback sees the complete edit.
            _storeSettings();
        }

        /// <summary>
        /// Builds an outfit named after the file, with the first category from the database when
        /// one can be read and the Casual defaults otherwise.
        /// </summary>
        private Outfit? CreateOutfitFromFile(string filePath)
        {
            try
            {
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                
                // Set default values
                var categoryName = "Casual";
                Guid? categoryId = null;
                
                try
                {
                    var databaseService = new DatabaseService();
                    // Task.Run(...).Result waits for the async query on a pool thread; a failure
                    // surfaces as an AggregateException, which the catch below absorbs.
                    var category = System.Threading.Tasks.Task.Run(async () => 
                    {
                        return await databaseService.GetFirstCategoryAsync();
                    }).Result;
                    
                    // When the database returns no category, the defaults of Casual and a null id
                    // stay.
                    if (category != null)
                    {
                        categoryName = category.Name;
                        categoryId = category.Id;
                    }
                }
                catch (Exception)
                {
                    // Fallback to defaults if database isn't available
                }
                
                // The Category enum is Casual in every case here; only CategoryName and CategoryId
                // reflect the database lookup.
                return new Outfit
                {
                    Name = fileName,
                    Category = OutfitCategory.Casual,
                    CategoryName = categoryName,
                    CategoryId = categoryId,
                    Tags = string.Empty,
                    AvatarFilePath = filePath,
                    ScreenshotBase64 = string.Empty,
                    IsFavorite = false
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        private void ResetConfirmations_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The program's own settings take both flags, which MainViewModel reads.
                _currentSettings.ConfirmDelete = true;
                _currentSettings.ConfirmRename = true;
                // SaveSettings also copies the dialog's current folder and auto-scan edits, so
                // those are stored now even if the user later cancels.
                SaveSettings();
                MessageBox.Show("All confirmation dialogs have been reset. You will now be asked to confirm delete and rename operations.", 
                    "Confirmations Reset", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error resetting confirmations: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Called once from the constructor, so the counts show the collections as they were when
        /// the dialog opened and are not refreshed after a scan.
        /// </summary>
        private void DisplayDatabaseInfo()
        {
            try
            {
                // Database file path
                var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                         "3DXOutfitManager", "Data", "outfitmanager.db");
                
                // Check database file size
                if (File.Exists(dbPath))
                {
                    // The size is read from the database file under the user's roaming application
                    // data folder.
                    var fileInfo = new FileInfo(dbPath);
                    DatabaseSizeText.Text = FormatFileSize(fileInfo.Length);
                }
                else
                {
                    DatabaseSizeText.Text = "Not found";
                }
                
                // Display item counts
                var outfitsCount = _allOutfits?.Count ?? 0;
                var roomsCount = _allRooms?.Count ?? 0;
                var eventsCount = _allEvents?.Count ?? 0;
                
                OutfitsCountText.Text = $"{outfitsCount} outfits";
                RoomsCountText.Text = $"{roomsCount} rooms";
                EventsCountText.Text = $"{eventsCount} events";
            }
            catch (Exception)
            {
                // Any failure replaces all four texts, including a size that was already written.
                DatabaseSizeText.Text = "Error";
                OutfitsCountText.Text = "Error";
                RoomsCountText.Text = "Error";
                EventsCountText.Text = "Error";
            }
        }
        
        private string FormatFileSize(long bytes)
        {
            if (bytes == 0) return "0 KB"; // Show in KB instead of bytes for small files
            if (bytes < 1024) return $"{bytes} B";
            // 1048576 is 1024 times 1024; for example 500 bytes gives 500 B, 1536 gives 1.5 KB and
            // 2621440 gives 2.5 MB.
            if (bytes < 1048576) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / 1048576.0:F1} MB";
        }
    }
}
