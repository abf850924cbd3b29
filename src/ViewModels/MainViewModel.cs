/*
 * Holds the state behind the main window of a WPF app that catalogues avatars with their outfits,
 * rooms and calendar events, and turns user commands into edits on that state. Most edits follow
 * one path: change the in-memory collections, rebuild the filtered views through FilterOutfits or
 * FilterRooms, write the item to the database service when one exists, then call SaveData, which
 * rewrites everything to the database or, without one, to split JSON files. Two flags order
 * startup: _isInitialized gates toasts and mode switching, and _isDataLoaded gates saving. The
 * constructor loads data, hooks the settings, runs optional folder scans and applies the first
 * filters, in that order.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using OutfitManager.Dialogs;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.Views;

namespace OutfitManager.ViewModels
{
    /// <summary>
    /// Two storage modes share one code path: a set _databaseService means database mode and null
    /// means JSON mode, and most methods test it before each database call and then call SaveData
    /// either way.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Outfits live inside their avatars through Avatar.Outfits; there is no separate outfit
        /// list in memory, so flattening for the settings dialog, JSON saving or GetAllOutfits
        /// walks this collection.
        /// </summary>
        private ObservableCollection<Avatar> _avatars = new();
        private Avatar? _selectedAvatar;
        private string _searchText = string.Empty;
        private OutfitCategory? _selectedCategory;
        private bool _showFavoritesOnly;
        /// <summary>
        /// Replaced as a whole by FilterOutfits rather than edited in place; views bound to it pick
        /// up each new instance through the property change.
        /// </summary>
        private ObservableCollection<Outfit> _filteredOutfits = new();
        /// <summary>
        /// Loaded from the settings file in the constructor and later overwritten field by field
        /// from the database, so this one instance stays subscribed to Settings_PropertyChanged and
        /// is the object handed to the settings dialog.
        /// </summary>
        private Settings _settings;
        private readonly SettingsService _settingsService;
        private readonly FolderScanService _folderScanService;
        private readonly CalendarViewModel _calendarViewModel;
        private readonly SplitDataManager _splitDataManager;
        private readonly DatabaseManager _databaseManager;
        /// <summary>
        /// Null until a database is found initialized at startup or a migration succeeds; while it
        /// is null every save goes to the JSON files.
        /// </summary>
        private DatabaseService? _databaseService;
        
        // Calendar properties
        private ObservableCollection<Event> _allEvents = new();
        /// <summary>
        /// Cleared and refilled in place by LoadEventsForWeek rather than replaced.
        /// </summary>
        private ObservableCollection<Event> _eventsForSelectedWeek = new();
        /// <summary>
        /// Starts at the current date; any time of day is dropped when the week is computed.
        /// </summary>
        private DateTime _selectedCalendarDate = DateTime.Today;
        
        // Mode properties
        private AppMode _currentMode = AppMode.Outfits;
        /// <summary>
        /// Rooms is the full set; FilteredRooms is rebuilt from it on each filter pass and is what
        /// the room view shows.
        /// </summary>
        private ObservableCollection<Room> _rooms = new();
        private ObservableCollection<Room> _filteredRooms = new();
        private RoomCategory? _selectedRoomCategory;
        
        /// <summary>
        /// Becomes true once a load path finishes; until then selecting an avatar shows no toast
        /// and changing CurrentMode saves the mode but skips SwitchMode.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// SaveData returns without writing while this is false.
        /// </summary>
        private bool _isDataLoaded = false;
        /// <summary>
        /// Incremented by each FilterOutfits call; a call compares its own number with it after its
        /// await to learn whether a newer call has started since.
        /// </summary>
        private int _filterOutfitsCalls;
        /// <summary>
        /// Takes precedence over _selectedCategory in FilterOutfits; the enum is only consulted
        /// when this is null or empty.
        /// </summary>
        private string? _selectedCategoryName;
        private SortOption _selectedSortOption = SortOption.NameAsc;

        public Settings Settings => _settings;
        public CalendarViewModel CalendarViewModel => _calendarViewModel;
        public DatabaseService? DatabaseService => _databaseService;
        public SettingsService SettingsService => _settingsService;

        public ObservableCollection<Avatar> Avatars
        {
            get => _avatars;
            set
            {
                _avatars = value;
                OnPropertyChanged(nameof(Avatars));
            }
        }

        public Avatar? SelectedAvatar
        {
            get => _selectedAvatar;
            set
            {
                // The equality check keeps a repeated selection of the same avatar from
                // refiltering, rewriting settings and toasting again.
                if (_selectedAvatar != value)
                {
                    _selectedAvatar = value;
                    OnPropertyChanged(nameof(SelectedAvatar));
                    // Refilters on every change, including a change to null, which yields an empty
                    // outfit list.
                    FilterOutfits();
                    
                    if (_selectedAvatar != null)
                    {
                        // Only a non-null selection is remembered; setting null keeps the previous
                        // LastUsedAvatarId and the current theme.
                        _settings.LastUsedAvatarId = _selectedAvatar.Id;
                        _settingsService.SaveSettings(_settings);
                        
                        // Also save to database if available
                        if (_databaseService != null)
                        {
                            // Not awaited: the setter returns at once and the outcome of this
                            // database write is not observed here.
                            _ = Task.Run(async () => await _databaseService.UpdateSettingsAsync(_settings));
                        }
                        
                        // Show switch notification
                        if (_isInitialized && _selectedAvatar != null)
                        {
                            // Gated on _isInitialized, so selections made during a load before
                            // that flag is set stay silent.
                            ToastNotificationService.Instance.ShowSuccess($"Avatar switched to {_selectedAvatar.Name}", 3000);
                        }
                    }

                    if (_selectedAvatar != null)
                    {
                        // The theme follows the Gender of whichever avatar is now selected.
                        ThemeService.ApplyTheme(_selectedAvatar.Gender);
                    }
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // No equality check, so assigning the same text still refilters; the current mode
                // decides whether outfits or rooms are filtered.
                if (CurrentMode == AppMode.Outfits)
                {
                    FilterOutfits();
                }
                else
                {
                    FilterRooms();
                }
            }
        }

        public OutfitCategory? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                // Filters outfits whatever the mode, so resetting this while in room mode still
                // runs an outfit pass.
                FilterOutfits();
            }
        }

        public string? SelectedCategoryName
        {
            get => _selectedCategoryName;
            set
            {
                _selectedCategoryName = value;
                OnPropertyChanged(nameof(SelectedCategoryName));
                // A non-empty name set here overrides SelectedCategory inside FilterOutfits;
                // clearing it hands the decision back to the enum.
                FilterOutfits();
            }
        }

        public bool ShowFavoritesOnly
        {
            get => _showFavoritesOnly;
            set
            {
                _showFavoritesOnly = value;
                OnPropertyChanged(nameof(ShowFavoritesOnly));
                // One flag serves both lists; the current mode decides which one is refiltered.
                if (CurrentMode == AppMode.Outfits)
                {
                    FilterOutfits();
                }
                else
                {
                    FilterRooms();
                }
            }
        }


        public ObservableCollection<Outfit> FilteredOutfits
        {
            get => _filteredOutfits;
            set
            {
                _filteredOutfits = value;
                OnPropertyChanged(nameof(FilteredOutfits));
            }
        }

        public SortOption SelectedSortOption
        {
            get => _selectedSortOption;
            set
            {
                // Checked for change, so picking the sort already in use does not refilter.
                if (_selectedSortOption != value)
                {
                    _selectedSortOption = value;
                    OnPropertyChanged(nameof(SelectedSortOption));
                    FilterOutfits();
                }
            }
        }

        // Calendar Properties
        public ObservableCollection<Event> AllEvents
        {
            get => _allEvents;
            set
            {
                _allEvents = value;
                OnPropertyChanged(nameof(AllEvents));
            }
        }

        public ObservableCollection<Event> EventsForSelectedWeek
        {
            get => _eventsForSelectedWeek;
            set
            {
                _eventsForSelectedWeek = value;
                OnPropertyChanged(nameof(EventsForSelectedWeek));
            }
        }

        public DateTime SelectedCalendarDate
        {
            get => _selectedCalendarDate;
            set
            {
                _selectedCalendarDate = value;
                OnPropertyChanged(nameof(SelectedCalendarDate));
                // Every assignment, even of the same date, rebuilds the week list.
                LoadEventsForWeek();
            }
        }

        // Mode Properties
        public AppMode CurrentMode
        {
            get => _currentMode;
            set
            {
                if (_currentMode != value)
                {
                    _currentMode = value;
                    OnPropertyChanged(nameof(CurrentMode));
                    // IsOutfitMode and IsRoomMode are computed from the mode and have no setters,
                    // so their change must be announced here.
                    OnPropertyChanged(nameof(IsOutfitMode));
                    OnPropertyChanged(nameof(IsRoomMode));
                    
                    // Save to settings
                    _settings.CurrentMode = _currentMode;
                    // The mode is stored three times: in the settings file here, in the split data
                    // manager's mode preference next and in the database last, where the write is
                    // not awaited and its failure is dropped.
                    _settingsService.SaveSettings(_settings);
                    
                    // Also save to separate mode preference file
                    _splitDataManager.SaveLastUsedMode(_currentMode);
                    
                    // Also save to database if available
                    if (_databaseService != null)
                    {
                        _ = Task.Run(async () => 
                        {
                            try
                            {
                                await _databaseService.UpdateSettingsAsync(_settings);
                            }
                            catch
                            {
                                // Silently fail
                            }
                        });
                    }
                    
                    // Only switch mode if app has been initialized
                    if (_isInitialized)
                    {
                        // Startup load paths assign the mode while _isInitialized is still false,
                        // so only later changes toast and run SwitchMode, which applies the theme
                        // and clears the filters.
                        var modeToast = _currentMode == AppMode.Outfits ? "Outfit Mode" : "Room Mode";
                        ToastNotificationService.Instance.ShowSuccess($"You are now in {modeToast}", 3000);
                        
                        // Use the main SwitchMode method which also updates search text and other state
                        SwitchMode();
                    }
                }
            }
        }

        /// <summary>
        /// Read by the view; they change only through the notifications the CurrentMode setter
        /// raises.
        /// </summary>
        public bool IsOutfitMode => CurrentMode == AppMode.Outfits;
        public bool IsRoomMode => CurrentMode == AppMode.Rooms;

        // Room Properties
        public ObservableCollection<Room> Rooms
        {
            get => _rooms;
            set
            {
                _rooms = value;
                OnPropertyChanged(nameof(Rooms));
            }
        }

        public ObservableCollection<Room> FilteredRooms
        {
            get => _filteredRooms;
            set
            {
                _filteredRooms = value;
                OnPropertyChanged(nameof(FilteredRooms));
            }
        }

        public RoomCategory? SelectedRoomCategory
        {
            get => _selectedRoomCategory;
            set
            {
                _selectedRoomCategory = value;
                OnPropertyChanged(nameof(SelectedRoomCategory));
                // Only the room list is refiltered, whatever the mode.
                FilterRooms();
            }
        }

        public MainViewModel()
        {
            _settingsService = new SettingsService();
            _folderScanService = new FolderScanService();
            _splitDataManager = new SplitDataManager();
            _databaseManager = new DatabaseManager();
            _calendarViewModel = new CalendarViewModel();
            // Settings come from the file first; a database load inside LoadDataWithoutMigration
            // later overwrites most of their fields on this same object.
            _settings = _settingsService.LoadSettings();
            
            // Initialize DebugLogger with settings
            DebugLogger.IsEnabled = true; // Always enable for troubleshooting
            
            AddAvatarCommand = new RelayCommand(AddAvatar);
            // The command can run only with an avatar selected; AddOutfit checks the selection
            // again itself.
            AddOutfitCommand = new RelayCommand(AddOutfit, () => SelectedAvatar != null);
            EditOutfitCommand = new RelayCommand<Outfit>(EditOutfit);
            DeleteOutfitCommand = new RelayCommand<Outfit>(DeleteOutfit);
            RenameAvatarFileCommand = new RelayCommand<Outfit>(RenameAvatarFile);
            ToggleFavoriteCommand = new RelayCommand<Outfit>(ToggleFavorite);
            OpenSettingsCommand = new RelayCommand(OpenSettings);
            ExportDataCommand = new RelayCommand(ExportData);
            ImportDataCommand = new RelayCommand(ImportData);
            ClearFiltersCommand = new RelayCommand(ClearFilters);
            EditAvatarCommand = new RelayCommand<Avatar>(EditAvatar);
            DeleteAvatarCommand = new RelayCommand<Avatar>(DeleteAvatar);
            ToggleFavoritesCommand = new RelayCommand(ToggleFavorites);
            
            // Room commands
            AddRoomCommand = new RelayCommand(AddRoom);
            EditRoomCommand = new RelayCommand<Room>(EditRoom);
            DeleteRoomCommand = new RelayCommand<Room>(DeleteRoom);
            ToggleRoomFavoriteCommand = new RelayCommand<Room>(ToggleRoomFavorite);
            ScanRoomFolderCommand = new RelayCommand(ScanRoomFolder);
            // Bound to ToggleMode, which flips CurrentMode; the setter then persists the mode and,
            // once initialized, calls SwitchMode.
            SwitchModeCommand = new RelayCommand(ToggleMode);
            
            // Calendar commands
            AddEventCommand = new RelayCommand(AddEvent);
            EditEventCommand = new RelayCommand<Event>(EditEvent);
            DeleteEventCommand = new RelayCommand<Event>(DeleteEvent);
            
            // Load data without migration dialog first
            LoadDataWithoutMigration();
            
            // Subscribed after loading, so the settings copied in from the database during the
            // load do not reach the handler.
            _settings.PropertyChanged += Settings_PropertyChanged;
            
            // Perform intelligent auto-scan if enabled
            if (_settings.AutoScanOnStartup)
            {
                // Not awaited: the scan runs synchronously up to its first database await, so
                // without a database it finishes inside the constructor; it catches its own
                // exceptions.
                _ = PerformIntelligentAutoScan();
            }
            
            // Perform intelligent auto-scan for rooms if enabled
            if (_settings.AutoScanRoomsOnStartup)
            {
                // Runs synchronously and may add rooms and save them before the final filter
                // passes below.
                PerformIntelligentRoomAutoScan();
            }
            
            // Runs last so the lists reflect the loaded data and whatever the synchronous part of
            // the scans added.
            FilterOutfits(); // Apply initial filtering after all data is loaded
            FilterRooms(); // Apply initial room filtering too
        }

        public ICommand AddAvatarCommand { get; }
        public ICommand AddOutfitCommand { get; }
        public ICommand EditOutfitCommand { get; }
        public ICommand DeleteOutfitCommand { get; }
        public ICommand RenameAvatarFileCommand { get; }
        public ICommand ToggleFavoriteCommand { get; }
        public ICommand OpenSettingsCommand { get; }
        public ICommand ExportDataCommand { get; }
        public ICommand ImportDataCommand { get; }
        public ICommand ClearFiltersCommand { get; }
        public ICommand EditAvatarCommand { get; }
        public ICommand DeleteAvatarCommand { get; }
        public ICommand ToggleFavoritesCommand { get; }
        
        // Room Commands
        public ICommand AddRoomCommand { get; }
        public ICommand EditRoomCommand { get; }
        public ICommand DeleteRoomCommand { get; }
        public ICommand ToggleRoomFavoriteCommand { get; }
        public ICommand ScanRoomFolderCommand { get; }
        public ICommand SwitchModeCommand { get; }
        
        // Calendar Commands
        public ICommand AddEventCommand { get; }
        public ICommand EditEventCommand { get; }
        public ICommand DeleteEventCommand { get; }

        private async void AddAvatar()
        {
            // Show the detailed avatar creation dialog
            var addAvatarDialog = new AddAvatarDialog();
            // ShowDialog returns true only when the dialog was accepted; cancelling or closing
            // leaves everything as it was.
            var result = addAvatarDialog.ShowDialog();
            
            if (result == true)
            {
                var newAvatar = addAvatarDialog.Avatar;
                
                // Subscribe to Gender property changes to update theme when needed
                newAvatar.PropertyChanged += (s, e) =>
                {
                    // The handler is attached only here, so it reacts to Gender edits on avatars
                    // created in this session, and only while that avatar is the selected one.
                    if (e.PropertyName == nameof(Avatar.Gender) && newAvatar == SelectedAvatar)
                    {
                        ThemeService.ApplyTheme(newAvatar.Gender);
                    }
                };
                
                Avatars.Add(newAvatar);
                // Selecting through the setter refilters, stores LastUsedAvatarId and applies the
                // theme before the database insert below runs.
                SelectedAvatar = newAvatar;
                OnPropertyChanged(nameof(Avatars));
                OnPropertyChanged(nameof(SelectedAvatar));
                
                // Save to database if available
                if (_databaseService != null)
                {
                    // Inserted explicitly because SaveDataToDatabaseAsync only updates avatars;
                    // the SaveData that follows then upserts the new avatar's outfits too.
                    await _databaseService.AddAvatarAsync(newAvatar);
                }
                
                SaveData();
            }
        }

        private async void EditAvatar(Avatar avatar)
        {
            if (avatar == null) return;

            var dialog = new EditAvatarDialog(avatar);
            // On acceptance, the avatar object that was passed in is what gets written to the
            // database and saved; nothing is read back from the dialog.
            if (dialog.ShowDialog() == true)
            {
                OnPropertyChanged(nameof(Avatars));
                OnPropertyChanged(nameof(SelectedAvatar));
                
                // Save to database if available
                if (_databaseService != null)
                {
                    await _databaseService.UpdateAvatarAsync(avatar);
                }
                
                SaveData();
            }
        }

        private async void DeleteAvatar(Avatar avatar)
        {
            if (avatar == null) return;

            // Unlike outfit deletion, this prompt ignores Settings.ConfirmDelete and always asks.
            var result = MessageBox.Show(
                $"Are you sure you want to delete the avatar '{avatar.Name}'?\n\nThis will also delete all outfits associated with this avatar.",
                "Delete Avatar",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // Removing the selected avatar makes the avatar list clear SelectedAvatar first.
                var wasSelected = SelectedAvatar == avatar;
                Avatars.Remove(avatar);
                if (wasSelected)
                {
                    // Falls back to the first remaining avatar, or to null when the list is now
                    // empty, which leaves the outfit list empty.
                    SelectedAvatar = Avatars.FirstOrDefault();
                }
                OnPropertyChanged(nameof(Avatars));
                OnPropertyChanged(nameof(SelectedAvatar));
                
                // Delete from database if available
                if (_databaseService != null)
                {
                    // The list and selection are updated before the database delete; SaveData
                    // afterwards rewrites only what remains.
                    await _databaseService.DeleteAvatarAsync(avatar.Id);
                }
                
                SaveData();
            }
        }

        private async void AddOutfit()
        {
            if (SelectedAvatar == null) return;

            var dialog = new AddOutfitDialog(SelectedAvatar);
            if (dialog.ShowDialog() == true)
            {
                // The dialog's outfit joins the selected avatar, and the refilter shows it at once
                // if it passes the current search, category and favorites filters.
                SelectedAvatar.Outfits.Add(dialog.Outfit);
                FilterOutfits();
                
                // Save to database if available, otherwise fall back to JSON
                if (_databaseService != null)
                {
                    // Inserted on its own here; SaveData afterwards looks it up by Id, finds it,
                    // and updates it instead of adding it a second time.
                    await _databaseService.AddOutfitAsync(dialog.Outfit);
                }
                
                SaveData();
            }
        }

        private async void EditOutfit(Outfit outfit)
        {
            // A selected avatar is required even though only the outfit itself is edited.
            if (outfit == null || SelectedAvatar == null) return;

            var dialog = new EditOutfitDialog(outfit);
            if (dialog.ShowDialog() == true)
            {
                // Refilters so a renamed or recategorised outfit moves to its sorted place or
                // drops out of the current filter.
                FilterOutfits();
                
                // Save to database if available
                if (_databaseService != null)
                {
                    await _databaseService.UpdateOutfitAsync(outfit);
                }
                
                SaveData();
            }
        }

        private async void DeleteOutfit(Outfit outfit)
        {
            if (outfit == null || SelectedAvatar == null) return;

            // Stays true when Settings.ConfirmDelete is off, so the outfit is then deleted without
            // any prompt.
            var confirm = true;
            if (Settings.ConfirmDelete)
            {
                var confirmDialog = new ConfirmationDialog("Confirm Delete", $"Are you sure you want to delete the outfit '{outfit.Name}'?", "Delete");
                confirmDialog.Owner = Application.Current.MainWindow;
                
                if (confirmDialog.ShowDialog() == true)
                {
                    confirm = true;
                    if (confirmDialog.DontAskAgain)
                    {
                        // Cleared through the dialog's do-not-ask option; SaveSettings stores it
                        // in the file and the database so later deletes skip the prompt.
                        Settings.ConfirmDelete = false;
                        SaveSettings();
                    }
                }
                else
                {
                    confirm = false;
                }
            }

            if (confirm)
            {
                // Remove searches only the selected avatar's collection, so an outfit held by
                // another avatar stays where it is.
                SelectedAvatar.Outfits.Remove(outfit);
                FilterOutfits();
                
                // Delete from database if available
                if (_databaseService != null)
                {
                    await _databaseService.DeleteOutfitAsync(outfit.Id);
                }
                
                SaveData();
            }
        }

        private void RenameAvatarFile(Outfit outfit)
        {
            // Outfits without a file path are ignored without any message.
            if (outfit == null || string.IsNullOrEmpty(outfit.AvatarFilePath))
                return;

            var confirm = true;
            // Same confirmation pattern as deletion, driven by ConfirmRename instead.
            if (Settings.ConfirmRename)
            {
                var confirmDialog = new ConfirmationDialog("Confirm Rename", $"Rename file to '{outfit.SuggestedFilename}'?", "Rename");
                confirmDialog.Owner = Application.Current.MainWindow;
                
                if (confirmDialog.ShowDialog() == true)
                {
                    confirm = true;
                    if (confirmDialog.DontAskAgain)
                    {
                        Settings.ConfirmRename = false;
                        SaveSettings();
                    }
                }
                else
                {
                    confirm = false;
                }
            }

            if (confirm)
            {
                try
                {
                    var directory = Path.GetDirectoryName(outfit.AvatarFilePath);
                    // Example: C:\A\old.x with suggested name new.x gives C:\A\new.x; a null
                    // directory, as for a root path, is treated as empty and the new name is
                    // combined with nothing.
                    var newPath = Path.Combine(directory ?? "", outfit.SuggestedFilename);
                    // The check keeps the move from landing on an existing file; the toast and
                    // early return leave the outfit and its file untouched.
                    if (File.Exists(newPath))
                    {
                        ToastNotificationService.Instance.ShowError("A file with that name already exists.");
                        return;
                    }
                    // The file moves before the stored path is updated, so a move that throws
                    // leaves the path pointing at the original file.
                    File.Move(outfit.AvatarFilePath, newPath);
                    outfit.AvatarFilePath = newPath;
                    ToastNotificationService.Instance.ShowSuccess("File renamed successfully!");
                    SaveData();
                }
                catch (Exception ex)
                {
                    // Missing source files, locked files and permission errors all end here, with
                    // the outfit left unchanged.
                    CrashManager.Instance.LogCrash(ex, "Rename Avatar File Operation");
                    ToastNotificationService.Instance.ShowError($"Failed to rename file: {ex.Message}");
                }
            }
        }

        private void ToggleFavorite(Outfit outfit)
        {
            try
            {
                if (outfit == null) return;
                // The flag flips first; the toast text below reads the new value.
                outfit.IsFavorite = !outfit.IsFavorite;
                
                // Save to database if available
                if (_databaseService != null)
                {
                    // Not awaited; in database mode the SaveData call below also updates every
                    // outfit, this one included.
                    _ = Task.Run(async () => 
                    {
                        try
                        {
                           await _databaseService.UpdateOutfitAsync(outfit);
                        }
                        catch
                        {
                            // Silently fail, UI will update when user refreshes
                        }
                    });
                }
                
                SaveData();
                
                var message = outfit.IsFavorite ? "Added to favorites!" : "Removed from favorites";
                ToastNotificationService.Instance.ShowSuccess(message);
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, $"Toggle Favorite Operation");
                ToastNotificationService.Instance.ShowError($"Failed to update favorite");
            }
        }

        private void ToggleFavorites()
        {
            // Toggle the favorites filter
            ShowFavoritesOnly = !ShowFavoritesOnly;
            // In outfit mode the setter above has already started a pass, and this second call
            // supersedes it through the call counter; in room mode the setter filters rooms and
            // this line adds an outfit pass.
            FilterOutfits();
        }

        /// <summary>
        /// The settings dialog gets a flat copy of all outfits. Outfits it discovers are all added
        /// to the first avatar, and a default avatar is created if none exists.
        /// </summary>
        private async void OpenSettings()
        {
            // A separate collection holding the same outfit objects; adding to or removing from it
            // does not change any avatar.
            var allOutfits = new ObservableCollection<Outfit>();
            foreach (var avatar in Avatars)
            {
                foreach (var outfit in avatar.Outfits)
                {
                    allOutfits.Add(outfit);
                }
            }

            // The dialog copies the fields it shows onto _settings and stores them through SaveSettings.
            var settingsDialog = new SettingsDialog(_settings, allOutfits, Rooms, AllEvents, SaveSettings);
            // The owner makes the dialog modal over the main window.
            settingsDialog.Owner = Application.Current.MainWindow;
            // Taken before the dialog opens so rooms added by a scan inside it are detected even
            // when the dialog is cancelled.
            var roomCount = Rooms.Count;
            if (settingsDialog.ShowDialog() == true)
            {
                FilterOutfits();
                FilterRooms();
                
                // Add any new outfits from scan
                if (settingsDialog.NewOutfits.Count > 0)
                {
                    if (Avatars.Count == 0)
                    {
                        // Stored in the database first, then added and selected; the selection
                        // goes through the setter and saves LastUsedAvatarId.
                        var newDefaultAvatar = new Avatar { Name = "Default Avatar", Color = "#FF6B9D" };
                        if (_databaseService != null)
                        {
                            await _databaseService.AddAvatarAsync(newDefaultAvatar);
                        }
                        Avatars.Add(newDefaultAvatar);
                        SelectedAvatar = newDefaultAvatar;
                    }

                    // Every scanned outfit goes to the first avatar, not the selected one: with
                    // avatars A and B and B selected, the outfits land in A and show only once A
                    // is selected.
                    var targetAvatar = Avatars.First();
                    foreach (var outfit in settingsDialog.NewOutfits)
                    {
                        targetAvatar.Outfits.Add(outfit);
                        if (_databaseService != null)
                        {
                            // Each outfit is stored against that avatar's Id one at a time;
                            // SaveData below then finds them by Id and updates them.
                            await _databaseService.AddOutfitForAvatarAsync(targetAvatar.Id, outfit);
                        }
                    }
                }
                
                FilterOutfits();
            }

            // The room scan adds to Rooms whatever the dialog's result; these rooms and the
            // scanned outfits are stored here, once.
            if (Rooms.Count > roomCount || settingsDialog.NewOutfits.Count > 0)
            {
                // Example: 4 rooms before the dialog and a scan that adds 2 gives 6, which is more
                // than 4, so rooms are refiltered and everything is saved.
                FilterRooms();
                SaveData();
            }
        }

        public async System.Threading.Tasks.Task PerformIntelligentAutoScan()
        {
            // Checked again here because the method is public and can be called apart from the
            // constructor.
            if (!_settings.AutoScanOnStartup) return;

            try
            {
                var totalNewOutfits = 0;
                var scannedAvatars = 0;
                
                foreach (var avatar in Avatars)
                {
                    var folderPath = avatar.OutfitFolderPath;
                    if (string.IsNullOrEmpty(folderPath))
                    {
                        // Only the first avatar may borrow DefaultAvatarFolder: with avatars A and
                        // B both lacking folders and a default set, A is scanned in the default
                        // folder and B is skipped.
                        if (avatar == Avatars.First() && !string.IsNullOrEmpty(_settings.DefaultAvatarFolder))
                        {
                            folderPath = _settings.DefaultAvatarFolder;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Folders that no longer exist are skipped and not counted in scannedAvatars.
                    if (Directory.Exists(folderPath))
                    {
                        scannedAvatars++;
                        // The scan is given its own collection of the same outfit objects, so the
                        // avatar's list can grow below without changing what the scan received.
                        var existingOutfits = new ObservableCollection<Outfit>();
                        foreach (var outfit in avatar.Outfits)
                        {
                            existingOutfits.Add(outfit);
                        }

                        // A LastScanTime of DateTime.MinValue means no scan has been recorded, and
                        // null is passed; otherwise the recorded time is passed on.
                        var scanResult = _folderScanService.ScanFolderForAvatarFiles(folderPath, existingOutfits, _settings.LastScanTime != DateTime.MinValue ? _settings.LastScanTime : null);
                        
                        if (scanResult.HasChanges)
                        {
                            foreach (var outfit in scanResult.NewOutfits)
                            {
                                // New outfits join the avatar whose folder produced them and are
                                // stored one by one, each database insert awaited before the next.
                                avatar.Outfits.Add(outfit);
                                totalNewOutfits++;
                                
                                // Save to database if available
                                if (_databaseService != null)
                                {
                                    await _databaseService.AddOutfitForAvatarAsync(avatar.Id, outfit);
                                }
                            }
                        }
                    }
                }

                if (totalNewOutfits > 0)
                {
                    FilterOutfits();
                    SaveData();
                    // LastScanTime advances only when something new was found; a scan that finds
                    // nothing keeps the old time.
                    _settings.LastScanTime = DateTime.Now;
                    SaveSettings();
                    ToastNotificationService.Instance.ShowSuccess($"Auto-scan complete! Scanned {scannedAvatars} folders, found {totalNewOutfits} new outfits");
                    
                    // Show scan completion dialog
                    try
                    {
                        var scanCompleteDialog = new OutfitManager.Dialogs.ScanResultDialog();
                        if (Application.Current?.MainWindow != null)
                        {
                            scanCompleteDialog.Owner = Application.Current.MainWindow;
                        }
                        scanCompleteDialog.SetSuccessResult("Auto-scan completed!", "Your library has been updated.", scannedAvatars, totalNewOutfits, 0);
                        scanCompleteDialog.ShowDialog();
                    }
                    catch
                    {
                        // Ignore dialog errors, continue without showing it
                    }
                }
                else if (scannedAvatars > 0)
                {
                    // With folders scanned but nothing new only an info toast appears; when no
                    // folder could be scanned there is no message at all.
                    ToastNotificationService.Instance.ShowInfo($"Auto-scan complete! Scanned {scannedAvatars} folders, no new outfits found");
                }
            }
            catch (Exception ex)
            {
                // Silently fail auto-scan to avoid interrupting app startup
            }
        }


        private void ExportData()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                DefaultExt = "json"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    ToastNotificationService.Instance.ShowInfo($"Exporting data...");
                    
                    // Only the Avatars collection is serialized, with whatever the serializer
                    // reads from each avatar; rooms, events and settings are not part of the
                    // export.
                    var json = System.Text.Json.JsonSerializer.Serialize(Avatars, new System.Text.Json.JsonSerializerOptions 
                    { 
                        WriteIndented = true 
                    });
                    // WriteAllText creates the chosen file or replaces its contents.
                    File.WriteAllText(saveFileDialog.FileName, json);
                    ToastNotificationService.Instance.ShowSuccess($"Data exported successfully!");
                }
                catch (Exception ex)
                {
                    CrashManager.Instance.LogCrash(ex, $"Export Data Operation");
                    ToastNotificationService.Instance.ShowError($"Failed to export data: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Import replaces every avatar, in memory and in the store, and selects the first one. A
        /// JSON document that deserializes to null leaves the current data untouched.
        /// </summary>
        private async void ImportData()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    ToastNotificationService.Instance.ShowInfo($"Importing data...");
                    
                    var json = File.ReadAllText(openFileDialog.FileName);
                    // A document whose root is not an array of avatars throws here and ends in the
                    // catch before anything is changed.
                    var importedAvatars = System.Text.Json.JsonSerializer.Deserialize<ObservableCollection<Avatar>>(json);
                    
                    if (importedAvatars != null)
                    {
                        // SaveDataToDatabaseAsync only updates avatars, so the old ones are
                        // deleted and the imported ones inserted with their outfits.
                        if (_databaseService != null)
                        {
                            foreach (var avatar in Avatars)
                            {
                                // Current avatars are deleted by Id before the imported ones are
                                // inserted, so an imported avatar sharing an Id with an existing
                                // one is removed and inserted anew rather than updated.
                                await _databaseService.DeleteAvatarAsync(avatar.Id);
                            }
                            foreach (var avatar in importedAvatars)
                            {
                                await _databaseService.AddAvatarAsync(avatar);
                            }
                        }
                        // Cleared and refilled in place so bindings to Avatars keep the same
                        // collection instance.
                        Avatars.Clear();
                        foreach (var avatar in importedAvatars)
                        {
                            Avatars.Add(avatar);
                        }
                        // Goes through the setter, which refilters and remembers the first
                        // imported avatar; an empty import leaves no selection.
                        SelectedAvatar = Avatars.FirstOrDefault();
                        FilterOutfits();
                        SaveData();
                        ToastNotificationService.Instance.ShowSuccess($"Data imported successfully! {importedAvatars.Count} avatars loaded.");
                    }
                }
                catch (Exception ex)
                {
                    CrashManager.Instance.LogCrash(ex, $"Import Data Operation");
                    ToastNotificationService.Instance.ShowError($"Failed to import data: {ex.Message}");
                }
            }
        }

        private void ClearFilters()
        {
            // Each assignment triggers its own filter pass, four in all; for outfits the call
            // counter keeps only the newest result when passes overlap. The room category and the
            // sort order are left as they are.
            SearchText = string.Empty;
            SelectedCategory = null;
            SelectedCategoryName = null;
            ShowFavoritesOnly = false;
        }

        private void LoadDataWithoutMigration()
        {
            DebugLogger.LogInfo("LoadDataWithoutMigration called");
            
            try
            {
                // Check if database is already initialized
                if (_databaseManager.IsDatabaseInitialized())
                {
                    DebugLogger.LogInfo("Database is initialized, loading from database");
                    _databaseService = _databaseManager.GetDatabaseService();
                    LoadDataFromDatabaseSync();
                    // Set only after the load, so selecting the stored avatar and resetting the
                    // mode during it show no toast and skip SwitchMode.
                    _isInitialized = true;
                }
                else
                {
                    DebugLogger.LogInfo("Database not initialized, checking for JSON data");
                    // Check if there's data to migrate from JSON
                    var appDataPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "3DXOutfitManager", "Data", "appdata.json");
                    
                    // Without a database, JSON is read only when appdata.json exists; otherwise
                    // the collections stay empty.
                    if (File.Exists(appDataPath))
                    {
                        DebugLogger.LogInfo("JSON data found, loading from JSON");
                        LoadAllDataAndSettings();
                    }
                    else
                    {
                        DebugLogger.LogInfo("No data found, starting with empty collections");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError($"LoadDataWithoutMigration error: {ex.Message}");
                // LoadDataFromDatabaseSync catches its own errors, so an exception here comes from
                // checking or opening the database, and the JSON load is tried instead.
                LoadAllDataAndSettings();
            }
        }

        public async Task ShowMigrationDialogIfNeeded()
        {
            try
            {
                var appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "3DXOutfitManager", "Data", "appdata.json");
                
                // Asks only when the JSON data file exists; MessageBoxResult.No is the default
                // button, so pressing Enter declines.
                if (File.Exists(appDataPath))
                {
                    var result = MessageBox.Show(
                        "Do you want to migrate your data to SQLite?\n\n" +
                        "This will convert your JSON files to a SQLite database for better performance and reliability.",
                        "Data Migration",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No);
                    
                    // Bring the dialog to front and focus it
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var mainWindow = Application.Current.MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.Activate();
                            // Setting Topmost and clearing it at once raises the main window above
                            // other windows without leaving it pinned there.
                            mainWindow.Topmost = true;
                            mainWindow.Topmost = false;
                        }
                    });
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // On success the database becomes the store and everything is reloaded
                        // from it; the reload clears the collections first, so nothing is doubled.
                        // On failure _databaseService keeps its value and the data already loaded
                        // stays in use.
                        var migrated = await _databaseManager.MigrateFromJsonAsync();
                        if (migrated)
                        {
                            _databaseService = _databaseManager.GetDatabaseService();
                            LoadDataFromDatabaseSync();
                        }
                        else
                        {
                            ToastNotificationService.Instance.ShowWarning("Migration failed. Continuing with JSON files.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Silently fail - JSON loading will happen in LoadAllDataAndSettings
            }
        }

        private async void InitializeDatabaseAndLoadData()
        {
            try
            {
                // Check if there's existing JSON data to migrate
                var appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "3DXOutfitManager", "Data", "appdata.json");
                
                if (File.Exists(appDataPath))
                {
                    var result = MessageBox.Show(
                        "Do you want to migrate your data to SQLite?\n\nThis will convert your JSON files to a SQLite database for better performance and reliability.",
                        "Data Migration",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No);
                    
                    if (result == MessageBoxResult.Yes)
                    {
                        // Migrate existing JSON data
                        var migrated = await _databaseManager.MigrateFromJsonAsync();
                        if (migrated)
                        {
                            _databaseService = _databaseManager.GetDatabaseService();
                            LoadDataFromDatabaseSync();
                            _isInitialized = true;
                        }
                        else
                        {
                            ToastNotificationService.Instance.ShowWarning("Migration failed. Falling back to JSON files.");
                            LoadAllDataAndSettings();
                        }
                    }
                    else
                    {
                        // User declined migration, use JSON
                        LoadAllDataAndSettings();
                    }
                }
                else
                {
                    // No JSON data exists, try to initialize database
                    if (!_databaseManager.IsDatabaseInitialized())
                    {
                        var initialized = await _databaseManager.InitializeDatabaseAsync();
                        if (!initialized)
                        {
                            MessageBox.Show("Failed to initialize database. Falling back to JSON files.",
                                "Database Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                            LoadAllDataAndSettings();
                            return;
                        }
                    }
                    
                    _databaseService = _databaseManager.GetDatabaseService();
                    LoadDataFromDatabaseSync();
                    _isInitialized = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Database initialization failed: {ex.Message}\n\nFalling back to JSON files.",
                    "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                LoadAllDataAndSettings();
            }
        }

        private void LoadDataFromDatabaseSync()
        {
            try
            {
                // Clear current data
                Avatars.Clear();
                // Clearing first lets the method run again through RefreshDataFromDatabase without
                // doubling avatars, rooms or events.
                FilteredOutfits.Clear();
                Rooms.Clear();
                AllEvents.Clear();

                // Run database migration to ensure all columns exist (synchronously)
                if (_databaseService != null)
                {
                    try
                    {
                        DebugLogger.LogInfo("Running database migration to ensure all columns exist...");
                        // Blocks the calling thread until the schema step finishes; a failure is
                        // only logged and the load continues.
                        _databaseService.EnsureDatabaseCreatedAsync().Wait();
                        DebugLogger.LogInfo("Migration completed successfully");
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogWarning($"Migration warning: {ex.Message}");
                    }
                }

                // Load data synchronously
                var avatars = _databaseService?.GetAvatarsAsync().Result ?? new List<Avatar>();
                // Each .Result blocks until its query finishes; a failing query throws out to the
                // outer catch, which logs and keeps whatever was loaded so far. With no database
                // service every query yields an empty list, so the collections end up empty.
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: Loaded {avatars.Count} avatars from database");
                
                foreach (var avatar in avatars)
                {
                    DebugLogger.LogInfo($"  Avatar '{avatar.Name}': {avatar.Outfits?.Count ?? 0} outfits loaded via Include");
                    Avatars.Add(avatar);
                }
                
                // Check each avatar's outfits
                foreach (var avatar in Avatars)
                {
                    // A null Outfits collection is replaced here because the SelectMany below
                    // would throw on it.
                    if (avatar.Outfits == null)
                    {
                        avatar.Outfits = new System.Collections.ObjectModel.ObservableCollection<Outfit>();
                        DebugLogger.LogWarning($"  Avatar '{avatar.Name}' had null Outfits collection - initialized");
                    }
                    else
                    {
                        DebugLogger.LogInfo($"  Avatar '{avatar.Name}': Outfits collection has {avatar.Outfits.Count} items");
                    }
                }
                
                // Load all outfits from database
                var outfits = _databaseService?.GetOutfitsAsync().Result ?? new List<Outfit>();
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: Loaded {outfits.Count} total outfits from database");
                
                // Build a set of outfit IDs that were already loaded via Include()
                var loadedOutfitIds = new HashSet<Guid>(
                    Avatars.SelectMany(a => a.Outfits).Select(o => o.Id)
                );
                
                // Find outfits that weren't loaded via Include() - these need manual association
                var outfitsNotLoaded = outfits.Where(o => !loadedOutfitIds.Contains(o.Id)).ToList();
                // Example: the first avatar arrives with 3 outfits, a second with 2, and the
                // outfit query returns 7; the 2 outfits in neither collection are added to the
                // first avatar. With no avatars they stay out of memory.
                if (outfitsNotLoaded.Count > 0)
                {
                    DebugLogger.LogWarning($"  {outfitsNotLoaded.Count} outfits were not loaded via Include. Attempting to associate them...");
                    
                    // Try to associate orphaned outfits with the first avatar (fallback)
                    if (Avatars.Count > 0)
                    {
                        foreach (var orphanedOutfit in outfitsNotLoaded)
                        {
                            DebugLogger.LogInfo($"    Adding outfit '{orphanedOutfit.Name}' to first avatar as fallback");
                            Avatars[0].Outfits.Add(orphanedOutfit);
                        }
                    }
                }

                // Load rooms (synchronously)
                var rooms = _databaseService?.GetRoomsAsync().Result ?? new List<Room>();
                foreach (var room in rooms)
                {
                    Rooms.Add(room);
                }

                // Load events (synchronously)
                var events = _databaseService?.GetEventsAsync().Result ?? new List<Event>();
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: Loaded {events.Count} events from database");
                AllEvents.Clear(); // Clear first to ensure fresh load
                foreach (var evt in events)
                {
                    DebugLogger.LogInfo($"  Event: {evt.Name} on {evt.EventDate:yyyy-MM-dd}, IsAllDay={evt.IsAllDay}, StartTime={evt.StartTime}");
                    AllEvents.Add(evt);
                }

                // Load settings (synchronously)
                try
                {
                    var dbSettings = _databaseService?.GetSettingsAsync().Result;
                    if (dbSettings != null)
                    {
                        // Copied field by field into the existing settings object rather than
                        // replacing it, so the settings subscription and anyone holding the object
                        // see the new values.
                        _settings.DefaultAvatarFolder = dbSettings.DefaultAvatarFolder;
                        _settings.AutoScanOnStartup = dbSettings.AutoScanOnStartup;
                        _settings.DevelopmentMode = dbSettings.DevelopmentMode;
                        _settings.ConfirmDelete = dbSettings.ConfirmDelete;
                        _settings.ConfirmRename = dbSettings.ConfirmRename;
                        _settings.LastScanTime = dbSettings.LastScanTime;
                        _settings.DefaultRoomFolder = dbSettings.DefaultRoomFolder;
                        _settings.AutoScanRoomsOnStartup = dbSettings.AutoScanRoomsOnStartup;
                        _settings.LastUsedAvatarId = dbSettings.LastUsedAvatarId;
                        _settings.CurrentMode = dbSettings.CurrentMode;
                        
                        try
                        {
                            // Kept in a nested try so a failure on these fields keeps the ones
                            // already copied above.
                            _settings.EnableUISounds = dbSettings.EnableUISounds;
                            _settings.SoundVolume = dbSettings.SoundVolume;
                            _settings.EnableNotificationSounds = dbSettings.EnableNotificationSounds;
                            _settings.EnableNotifications = dbSettings.EnableNotifications;
                            _settings.NotificationTiming = dbSettings.NotificationTiming;
                        }
                        catch
                        {
                            // Audio/notification settings may not exist in old databases - use defaults
                            DebugLogger.LogWarning("Audio/notification settings not available in database - using defaults");
                        }
                        
                        // Set last used avatar if available
                        if (_settings.LastUsedAvatarId.HasValue)
                        {
                            // A stored Id with no matching avatar gives null, and the fallback
                            // further down then selects the first avatar.
                            SelectedAvatar = Avatars.FirstOrDefault(a => a.Id == _settings.LastUsedAvatarId.Value);
                        }
                        
                        // Set current mode - default to outfits
                        CurrentMode = AppMode.Outfits;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogWarning($"Error loading settings from database: {ex.Message} - continuing without database settings");
                }

                // Select first avatar if none selected
                if (SelectedAvatar == null && Avatars.Count > 0)
                {
                    SelectedAvatar = Avatars.First();
                    DebugLogger.LogInfo($"LoadDataFromDatabaseSync: Selected first avatar '{SelectedAvatar.Name}' (has {SelectedAvatar.Outfits?.Count ?? 0} outfits)");
                }

                // Set before the filter passes and any later save; from here on SaveData writes.
                _isDataLoaded = true;

                // Apply filtering to show outfits (this calls FilterOutfits)
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: About to call FilterOutfits. SelectedAvatar is {(SelectedAvatar != null ? SelectedAvatar.Name : "null")}, has {SelectedAvatar?.Outfits?.Count ?? 0} outfits");
                FilterOutfits();
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: After FilterOutfits, FilteredOutfits has {FilteredOutfits.Count} items");
                
                // Apply filtering to show rooms
                FilterRooms();

                // Update calendar with loaded events
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: About to update CalendarViewModel with {AllEvents.Count} events");
                // Hands the loaded events to the calendar and rebuilds the week list.
                UpdateCalendar();
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: CalendarViewModel.AllEvents now has {_calendarViewModel.AllEvents.Count} events");

                // Log final summary
                DebugLogger.LogInfo($"LoadDataFromDatabaseSync: SUMMARY - {Avatars.Count} avatars, {Avatars.Sum(a => a.Outfits?.Count ?? 0)} outfits total, {AllEvents.Count} events");
            }
            catch (Exception ex)
            {
                // An error ends the load here with the collections possibly half filled, and
                // _isDataLoaded stays false when the failure came before it was set.
                DebugLogger.LogError($"LoadDataFromDatabaseSync ERROR: {ex.Message}");
                DebugLogger.LogError($"Stack trace: {ex.StackTrace}");
            }
        }
        
        public void RefreshDataFromDatabase()
        {
            // Public entry for a full reload; since _isInitialized is normally true by then, the
            // reset to outfit mode inside the load toasts and clears the filters when room mode
            // was active.
            LoadDataFromDatabaseSync();
        }

        private async Task LoadDataFromDatabaseAsync()
        {
            try
            {
                if (_databaseService == null) return;

                // Load avatars
                var avatars = await _databaseService.GetAvatarsAsync();
                foreach (var avatar in avatars)
                {
                    Avatars.Add(avatar);
                }

                // Load events
                var events = await _databaseService.GetEventsAsync();
                AllEvents.Clear();
                foreach (var evt in events)
                {
                    AllEvents.Add(evt);
                }
                UpdateCalendar();

                // Load rooms
                var rooms = await _databaseService.GetRoomsAsync();
                foreach (var room in rooms)
                {
                    Rooms.Add(room);
                }

                // Load settings
                var settings = await _databaseService.GetSettingsAsync();
                if (settings != null)
                {
                    _settings.DefaultAvatarFolder = settings.DefaultAvatarFolder;
                    _settings.AutoScanOnStartup = settings.AutoScanOnStartup;
                    _settings.DevelopmentMode = settings.DevelopmentMode;
                    _settings.ConfirmDelete = settings.ConfirmDelete;
                    _settings.ConfirmRename = settings.ConfirmRename;
                    _settings.LastScanTime = settings.LastScanTime;
                    _settings.DefaultRoomFolder = settings.DefaultRoomFolder;
                    _settings.AutoScanRoomsOnStartup = settings.AutoScanRoomsOnStartup;
                    _settings.LastUsedAvatarId = settings.LastUsedAvatarId;
                    _settings.CurrentMode = settings.CurrentMode;

                    // Set last used avatar if available
                    if (_settings.LastUsedAvatarId.HasValue)
                    {
                        SelectedAvatar = Avatars.FirstOrDefault(a => a.Id == _settings.LastUsedAvatarId.Value);
                    }

                    // Set current mode - default to outfits
                    CurrentMode = AppMode.Outfits;
                }

                _isDataLoaded = true;
                _isInitialized = true;

                // Apply filtering to show outfits
                FilterOutfits();
                
                // Apply filtering to show rooms
                FilterRooms();

                DebugLogger.LogInfo($"Loaded from database: {Avatars.Count} avatars, {Rooms.Count} rooms, {AllEvents.Count} events");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to load data from database: {ex.Message}", "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadAllDataAndSettings()
        {
            try
            {
                // First, ensure rooms file has the latest format
                _splitDataManager.RepairRoomsFile();
                
                // Runs after the repair so the load reads the repaired rooms file.
                var appData = _splitDataManager.LoadData();
                DebugLogger.LogInfo($"Loading data: {appData.Avatars?.Count ?? 0} avatars found");

                if (appData.Avatars != null)
                {
                    foreach (var avatar in appData.Avatars)
                    {
                        // Appended, not cleared first; at startup the collection is empty.
                        Avatars.Add(avatar);
                        DebugLogger.LogInfo($"Added avatar: {avatar.Name}");
                    }
                }

                if (appData.Events != null)
                {
                    foreach (var evt in appData.Events)
                    {
                        AllEvents.Add(evt);
                    }
                }

                if (appData.Rooms != null)
                {
                    // Rooms alone are cleared before being refilled.
                    Rooms.Clear();
                    foreach (var room in appData.Rooms)
                    {
                        try
                        {
                            Rooms.Add(room);
                        }
                        catch (Exception ex)
                        {
                            // Failed to parse room - silently skip
                        }
                    }
                }
                
                // Load last used mode
                CurrentMode = _settings.CurrentMode;

                // The mode was assigned above while _isInitialized was still false, so it was
                // written back to storage but SwitchMode did not run; the theme is applied
                // explicitly near the end instead.
                UpdateCalendar();
                // Set before the avatar is selected below, so on this path the setter shows its
                // switch toast for the startup selection.
                _isInitialized = true;

                // Always select an avatar
                if (appData.LastUsedAvatarId.HasValue)
                {
                    DebugLogger.LogInfo($"Looking for avatar with ID: {appData.LastUsedAvatarId.Value}");
                    // Example: a stored Id matching the second avatar selects it; an Id with no
                    // match falls back to the first avatar.
                    var lastUsedAvatar = Avatars.FirstOrDefault(a => a.Id == appData.LastUsedAvatarId.Value);
                    if (lastUsedAvatar != null)
                    {
                        SelectedAvatar = lastUsedAvatar;
                        DebugLogger.LogInfo($"Selected last used avatar: {lastUsedAvatar.Name}");
                    }
                    else
                    {
                        DebugLogger.LogWarning($"Avatar with ID {appData.LastUsedAvatarId.Value} not found, selecting first available avatar");
                        if (Avatars.Count > 0)
                        {
                            var firstAvatar = Avatars.First();
                            SelectedAvatar = firstAvatar;
                            DebugLogger.LogInfo($"Selected first avatar as fallback: {firstAvatar.Name}");
                        }
                    }
                }
                else if (Avatars.Count > 0)
                {
                    // No last used avatar, select first available
                    var firstAvatar = Avatars.First();
                    SelectedAvatar = firstAvatar;
                    DebugLogger.LogInfo($"No last used avatar, selecting first: {firstAvatar.Name}");
                }

                DebugLogger.LogInfo($"Final avatar count: {Avatars.Count}");
                DebugLogger.LogInfo($"Selected avatar: {SelectedAvatar?.Name ?? "None"}");

                // Notify UI updates
                OnPropertyChanged(nameof(Avatars));
                OnPropertyChanged(nameof(SelectedAvatar));
                
                _isDataLoaded = true;
                
                // Apply theme based on current mode
                if (CurrentMode == AppMode.Rooms)
                {
                    // Needed because SwitchMode, which otherwise applies the room theme, was
                    // skipped during the load.
                    ThemeService.ApplyRoomTheme();
                }
                else if (SelectedAvatar != null)
                {
                    ThemeService.ApplyTheme(SelectedAvatar.Gender);
                }
            }
            catch (Exception ex)
            {
                // Nothing is saved over the unread files, as _isDataLoaded stays false.
                DebugLogger.LogError(ex, $"Error loading data");
                ToastNotificationService.Instance.ShowError($"Failed to load data: {ex.Message}");
            }
        }

        /// <summary>
        /// Stores the settings in settings.json and, where there is a database, in it too, since
        /// the next start reads them from there.
        /// </summary>
        public void SaveSettings()
        {
            _settingsService.SaveSettings(_settings);
            if (_databaseService != null)
            {
                // Not awaited; the caller returns once the file is written, before the database
                // write ends.
                _ = Task.Run(async () => await _databaseService.UpdateSettingsAsync(_settings));
            }
        }

        /// <summary>
        /// Returns without writing until _isDataLoaded is set, so a save fired during startup
        /// cannot overwrite stored data with empty collections. As async void, exceptions from
        /// either path end in the catch, which shows them in an error toast.
        /// </summary>
        public async void SaveData()
        {
            try
            {
                // Only save data if data has been loaded to prevent overwriting existing data
                if (!_isDataLoaded) return;

                // Save data to database
                if (_databaseService != null)
                {
                    // The database path rewrites every avatar, outfit, room and event, not only
                    // the item just edited.
                    await SaveDataToDatabaseAsync();
                }
                else
                {
                    // Fallback to JSON storage
                    SaveDataToJson();
                }
            }
            catch (Exception ex)
            {
                ToastNotificationService.Instance.ShowError($"Failed to save data: {ex.Message}");
            }
        }

        private async Task SaveDataToDatabaseAsync()
        {
            try
            {
                // Save avatars (update existing ones)
                foreach (var avatar in Avatars)
                {
                    // Avatars are only updated here; a new avatar must already have been inserted
                    // through AddAvatarAsync.
                    await _databaseService!.UpdateAvatarAsync(avatar);
                }

                // Save outfits (add new or update existing - handle both cases)
                foreach (var avatar in Avatars)
                {
                    foreach (var outfit in avatar.Outfits)
                    {
                        // Update if it exists, otherwise add it
                        var existingOutfit = await _databaseService!.GetOutfitAsync(outfit.Id);
                        if (existingOutfit != null)
                        {
                            await _databaseService.UpdateOutfitAsync(outfit);
                        }
                        else
                        {
                            await _databaseService.AddOutfitAsync(outfit);
                        }
                    }
                }

                // Save rooms (add new or update existing - handle both cases)
                foreach (var room in Rooms)
                {
                    // Update if it exists, otherwise add it
                    var existingRoom = await _databaseService!.GetRoomAsync(room.Id);
                    if (existingRoom != null)
                    {
                        await _databaseService.UpdateRoomAsync(room);
                    }
                    else
                    {
                        await _databaseService.AddRoomAsync(room);
                    }
                }

                // Save events (ensure IsAllDay is set correctly before saving)
                foreach (var evt in AllEvents)
                {
                    // Ensure IsAllDay is only true when there are no times
                    if (evt.StartTime.HasValue || evt.EndTime.HasValue)
                    {
                        // Example: an event with a 10:00 start marked all-day is turned into a
                        // timed event; one with neither time and not all-day becomes all-day. The
                        // in-memory event is changed too, not only the stored copy.
                        if (evt.IsAllDay)
                        {
                            evt.IsAllDay = false;
                        }
                    }
                    else if (!evt.IsAllDay) // Only set to all-day if it has no times
                    {
                        evt.IsAllDay = true;
                    }
                    
                    // Update if it exists, otherwise add it
                    var existingEvent = await _databaseService!.GetEventAsync(evt.Id);
                    // Same update-or-insert rule as outfits and rooms, keyed on the event Id.
                    if (existingEvent != null)
                    {
                        await _databaseService.UpdateEventAsync(evt);
                    }
                    else
                    {
                        await _databaseService.AddEventAsync(evt);
                    }
                }

                // Save settings
                await _databaseService!.UpdateSettingsAsync(_settings);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes avatars, a flattened outfit list, events, rooms, the selected avatar and the mode
        /// through SplitDataManager. Collections is always written empty.
        /// </summary>
        private void SaveDataToJson()
        {
            try
            {
                // Flatten all outfits from all avatars
                var allOutfits = new List<Outfit>();
                foreach (var avatar in Avatars)
                {
                    allOutfits.AddRange(avatar.Outfits);
                }

                // Save events (no conversion needed since Event is unified)
                var events = AllEvents.ToList();

                // LastUsedAvatarId is null when no avatar is selected, and BaseOutfitDirectory
                // mirrors the default avatar folder setting.
                var appData = new OutfitManager.Models.AppData
                {
                    BaseOutfitDirectory = _settings.DefaultAvatarFolder,
                    Avatars = Avatars.ToList(),
                    Outfits = allOutfits,
                    Collections = new List<object>(), // Collections removed - events are the same thing
                    Events = events,
                    Rooms = Rooms.ToList(),
                    LastUsedAvatarId = SelectedAvatar?.Id,
                    LastUsedMode = CurrentMode
                };

                // Use optimized split saving - only write changed files
                _splitDataManager.SaveData(appData);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private async Task<Outfit?> CreateOutfitFromFileAsync(string filePath)
        {
            try
            {
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                
                string defaultCategoryName = "Casual";
                Guid? defaultCategoryId = null;
                
                if (_databaseService != null)
                {
                    try
                    {
                        var firstCategory = await _databaseService.GetFirstCategoryAsync();
                        if (firstCategory != null)
                        {
                            defaultCategoryName = firstCategory.Name;
                            defaultCategoryId = firstCategory.Id;
                        }
                    }
                    catch (Exception)
                    {
                        // Silently fail, use default
                    }
                }
                
                return new Outfit
                {
                    Name = fileName,
                    Category = OutfitCategory.Casual,
                    CategoryName = defaultCategoryName,
                    CategoryId = defaultCategoryId,
                    Tags = string.Empty,
                    AvatarFilePath = filePath,
                    ScreenshotBase64 = string.Empty,
                    IsFavorite = false
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private Outfit? CreateOutfitFromFile(string filePath)
        {
            // Try to get the first category from database
            string defaultCategoryName = "Casual";
            if (_databaseService != null)
            {
                try
                {
                    var firstCategory = System.Threading.Tasks.Task.Run(async () => 
                        await _databaseService.GetFirstCategoryAsync()).Result;
                    if (firstCategory != null)
                    {
                        defaultCategoryName = firstCategory.Name;
                    }
                }
                catch
                {
                    // Silently fail, use default
                }
            }
            
            return new Outfit
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                Category = OutfitCategory.Casual,
                CategoryName = defaultCategoryName,
                Tags = string.Empty,
                AvatarFilePath = filePath,
                ScreenshotBase64 = string.Empty,
                IsFavorite = false
            };
        }

        /// <summary>
        /// Rebuilds FilteredOutfits from the selected avatar's outfits. Filters run in this order:
        /// linked versions, search text, category, favorites, then sorting. Because this is async
        /// void and awaits the version lookup, two quick calls can finish out of order; a call
        /// that a later one has overtaken leaves the list to it. With no avatar selected the
        /// result is empty.
        /// </summary>
        public async void FilterOutfits()
        {
            // Example: call 1 takes number 5 and awaits the version lookup; call 2 takes 6; when
            // call 1 resumes, 5 differs from 6 and it returns without touching the list.
            var filterCall = ++_filterOutfitsCalls;
            DebugLogger.LogInfo($"FilterOutfits called. SelectedAvatar: {(SelectedAvatar != null ? SelectedAvatar.Name : "null")}");
            
            // Get outfits from selected avatar or an empty collection if no avatar selected
            var outfitsToFilter = SelectedAvatar?.Outfits ?? new ObservableCollection<Outfit>();
            
            DebugLogger.LogInfo($"FilterOutfits: outfitsToFilter has {outfitsToFilter.Count} items");
            
            var filtered = outfitsToFilter.AsEnumerable();

            // Filter out version outfits if setting is off
            if (!(_settings?.ShowVersionsInMainView ?? false) && _databaseService != null)
            {
                try
                {
                    // Get all outfit IDs that are versions (linked outfits)
                    var linkedVersionIds = await _databaseService.GetAllLinkedVersionOutfitIdsAsync();
                    // Outfits whose Ids appear among the linked versions are hidden; without a
                    // database, or with the setting on, every outfit stays, and so does every
                    // outfit when the lookup throws.
                    filtered = filtered.Where(o => !linkedVersionIds.Contains(o.Id));
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex, "Error filtering out linked outfit versions");
                    // Continue without filtering versions on error
                }
            }

            // Apply search
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Both sides are lowered, so matching ignores case: searching "red" finds the name
                // "Red Dress", tags containing "RED", or a category name containing "red".
                var searchLower = SearchText.ToLower();
                filtered = filtered.Where(o =>
                    o.Name.ToLower().Contains(searchLower) ||
                    o.Tags.ToLower().Contains(searchLower) ||
                    (o.CategoryName ?? o.Category.ToString()).ToLower().Contains(searchLower));
            }

            // Apply category filter (check both CategoryName and legacy Category)
            if (!string.IsNullOrEmpty(SelectedCategoryName))
            {
                // Example: with SelectedCategoryName "Casual", an outfit whose CategoryName is
                // "Casual" matches, and so does one with no CategoryName whose enum Category is
                // Casual.
                filtered = filtered.Where(o => 
                    o.CategoryName == SelectedCategoryName || 
                    (string.IsNullOrEmpty(o.CategoryName) && o.Category.ToString() == SelectedCategoryName));
            }
            else if (SelectedCategory.HasValue)
            {
                // Backward compatibility: filter by legacy enum category
                filtered = filtered.Where(o => o.Category == SelectedCategory.Value);
            }

            // Apply favorites filter
            if (ShowFavoritesOnly)
            {
                filtered = filtered.Where(o => o.IsFavorite);
            }

            // Apply sorting
            filtered = ApplySorting(filtered);

            // Materialized before the staleness check, so the lambdas read the filter properties
            // as they stand at this point.
            var finalFiltered = filtered.ToList();
            if (filterCall != _filterOutfitsCalls) return;

            FilteredOutfits = new ObservableCollection<Outfit>(finalFiltered);
            OnPropertyChanged(nameof(FilteredOutfits));
        }

        private IEnumerable<Outfit> ApplySorting(IEnumerable<Outfit> outfits)
        {
            try
            {
                // The ordering is deferred and runs when FilterOutfits materializes it. Example
                // for CategoryAsc: outfits B (Formal), A (Formal) and C (Casual) come out as C, A,
                // B. An unlisted option falls back to name ascending.
                return SelectedSortOption switch
                {
                    SortOption.NameAsc => outfits.OrderBy(o => o.Name),
                    SortOption.NameDesc => outfits.OrderByDescending(o => o.Name),
                    SortOption.DateNewest => outfits.OrderByDescending(o => o.DateAdded),
                    SortOption.DateOldest => outfits.OrderBy(o => o.DateAdded),
                    SortOption.CategoryAsc => outfits.OrderBy(o => o.CategoryName ?? o.Category.ToString()).ThenBy(o => o.Name),
                    _ => outfits.OrderBy(o => o.Name)
                };
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "Error applying sorting");
                return outfits.OrderBy(o => o.Name);
            }
        }

        // Calendar Methods

        /// <summary>
        /// Lays out the calendar and the week list beside it from the stored events, once they are
        /// loaded and whenever they change.
        /// </summary>
        public void UpdateCalendar()
        {
            // The calendar gets the whole event list; the week list is then rebuilt from the same
            // events for the selected date.
            _calendarViewModel.UpdateEvents(AllEvents);
            LoadEventsForWeek();
        }

        public void LoadEventsForWeek()
        {
            // Calculate the start of the week (Sunday)
            var startOfWeek = SelectedCalendarDate.Date.AddDays(-(int)SelectedCalendarDate.DayOfWeek);
            // Calculate the end of the week (exclusive, next Sunday)
            var endOfWeek = startOfWeek.AddDays(7);
            
            // Filter events in memory (events are already loaded in _allEvents collection)
            EventsForSelectedWeek.Clear();
            // Example: a Wednesday has DayOfWeek 3, so the week runs from the Sunday three days
            // earlier up to but not including the next Sunday; an event late on Saturday is in,
            // one at midnight on the following Sunday is not.
            var eventsInWeek = AllEvents
                .Where(e => e.EventDate >= startOfWeek && e.EventDate < endOfWeek)
                .OrderBy(e => e.EventDate)
                .ToList();
            
            // The same collection is refilled, so bound views update through its own change
            // notifications.
            foreach (var evt in eventsInWeek)
            {
                EventsForSelectedWeek.Add(evt);
            }
        }

        private void SaveLastUsedAvatar(System.Guid avatarId)
        {
            try
            {
                _splitDataManager.SaveLastUsedAvatarId(avatarId);
            }
            catch (Exception ex)
            {
                // Silently fail to avoid interrupting user experience
            }
        }

        public List<Outfit> GetAllOutfits()
        {
            // Returns a new list holding the same outfit objects, grouped by avatar in list order;
            // changing the list does not change any avatar.
            var allOutfits = new List<Outfit>();
            foreach (var avatar in Avatars)
            {
                allOutfits.AddRange(avatar.Outfits);
            }
            return allOutfits;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only DevelopmentMode is handled, and toggling it leaves logging on, as the
            // constructor set it.
            if (e.PropertyName == nameof(Settings.DevelopmentMode))
            {
                // Ensure we don't disable logger for troubleshooting
                DebugLogger.IsEnabled = true;
                DebugLogger.LogInfo("Development Mode setting changed; DebugLogger remains enabled");
            }
        }

        private void SwitchMode()
        {
            // Apply mode-specific theme when switching modes
            if (CurrentMode == AppMode.Rooms)
            {
                ThemeService.ApplyRoomTheme();
            }
            else
            {
                if (SelectedAvatar != null)
                {
                    ThemeService.ApplyTheme(SelectedAvatar.Gender);
                }
            }

            // Clear search and filters when switching modes
            SearchText = string.Empty;
            // Each reset runs a filter pass: search and favorites filter the current mode's list,
            // the two category setters always filter outfits, and the room category always filters
            // rooms.
            SelectedCategory = null;
            SelectedCategoryName = null;
            SelectedRoomCategory = null;
            ShowFavoritesOnly = false;

            // Reapply filters for the new mode
            if (CurrentMode == AppMode.Outfits)
            {
                // This last pass runs with every filter already reset.
                FilterOutfits();
            }
            else
            {
                FilterRooms();
            }

            // Save mode preference
            SaveModePreference();
        }

        private void ToggleMode()
        {
            // Goes through the setter, which stores the mode and, once initialized, calls
            // SwitchMode.
            CurrentMode = (CurrentMode == AppMode.Outfits) ? AppMode.Rooms : AppMode.Outfits;
        }

        private void SaveModePreference()
        {
            try
            {
                _splitDataManager.SaveLastUsedMode(CurrentMode);
            }
            catch (Exception ex)
            {
                // Silently fail to avoid interrupting user experience
            }
        }

        #region Room Methods

        private async void AddRoom()
        {
            try
            {
                var dialog = new AddRoomDialog();
                // The owner makes the dialog modal over the main window.
                dialog.Owner = Application.Current.MainWindow;
                if (dialog.ShowDialog() == true)
                {
                    // Added before filtering so the room appears at once if it passes the current
                    // filters.
                    Rooms.Add(dialog.Room);
                    FilterRooms();
                    
                    if (_databaseService != null)
                    {
                        // Inserted here; SaveData afterwards finds it by Id and updates it.
                        await _databaseService.AddRoomAsync(dialog.Room);
                    }
                    
                    SaveData();
                    
                    ToastNotificationService.Instance.ShowSuccess($"Room '{dialog.Room.Name}' added!", 3000);
                }
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Add Room Operation");
                ToastNotificationService.Instance.ShowError("Failed to add room", 5000);
            }
        }

        private async void EditRoom(Room room)
        {
            try
            {
                if (room == null) return;
                
                var dialog = new EditRoomDialog(room);
                dialog.Owner = Application.Current.MainWindow;
                if (dialog.ShowDialog() == true)
                {
                    // The room object passed to the dialog is refiltered and written; nothing is
                    // read back from the dialog.
                    FilterRooms();
                    
                    if (_databaseService != null)
                    {
                        await _databaseService.UpdateRoomAsync(room);
                    }
                    
                    SaveData();
                    ToastNotificationService.Instance.ShowSuccess("Changes saved!", 3000);
                }
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Edit Room Operation");
                ToastNotificationService.Instance.ShowError("Failed to save changes", 5000);
            }
        }

        private async void DeleteRoom(Room room)
        {
            try
            {
                if (room == null) return;
                
                var result = MessageBox.Show(
                    $"Are you sure you want to delete the room '{room.Name}'?",
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                
                if (result == MessageBoxResult.Yes)
                {
                    // Kept so the toast can name the room after it has left the list.
                    var roomName = room.Name;
                    Rooms.Remove(room);
                    FilterRooms();
                    
                    if (_databaseService != null)
                    {
                        // The database delete is explicit because SaveData only writes rooms still
                        // in memory.
                        await _databaseService.DeleteRoomAsync(room.Id);
                    }
                    
                    SaveData();
                    ToastNotificationService.Instance.ShowSuccess($"Room '{roomName}' deleted", 3000);
                }
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Delete Room Operation");
                ToastNotificationService.Instance.ShowError("Failed to delete room", 5000);
            }
        }

        private void ToggleRoomFavorite(Room room)
        {
            try
            {
                if (room == null) return;
                room.IsFavorite = !room.IsFavorite;
                // No separate database call here; in database mode the room pass in SaveData
                // stores the flag.
                SaveData();
                var message = room.IsFavorite ? "Added to favorites!" : "Removed from favorites";
                ToastNotificationService.Instance.ShowSuccess(message, 3000);
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Toggle Room Favorite Operation");
                ToastNotificationService.Instance.ShowError("Failed to update favorite", 5000);
            }
        }

        private void ScanRoomFolder()
        {
            // A missing setting and a missing folder each end with their own toast before any scan
            // runs.
            if (string.IsNullOrEmpty(_settings.DefaultRoomFolder))
            {
                ToastNotificationService.Instance.ShowWarning("No default room folder set. Please set a folder in Settings first.", 4000);
                return;
            }

            if (!Directory.Exists(_settings.DefaultRoomFolder))
            {
                ToastNotificationService.Instance.ShowError($"Folder not found: {_settings.DefaultRoomFolder}", 5000);
                return;
            }

            try
            {
                var worldFiles = Directory.GetFiles(_settings.DefaultRoomFolder, "*.world", SearchOption.AllDirectories);
                // Paths are compared in lower case, so C:\R\Home.world and c:\r\home.WORLD count
                // as the same room; rooms without a path add null, which matches no file.
                var existingWorldFiles = Rooms.Select(r => r.WorldFilePath?.ToLowerInvariant()).ToHashSet();
                var newRooms = 0;

                foreach (var file in worldFiles)
                {
                    if (!existingWorldFiles.Contains(file.ToLowerInvariant()))
                    {
                        // A new room takes the file name without its extension, the Home category
                        // and the current time.
                        var room = new Room
                        {
                            Name = Path.GetFileNameWithoutExtension(file),
                            Category = RoomCategory.Home,
                            WorldFilePath = file,
                            DateAdded = DateTime.Now
                        };
                        Rooms.Add(room);
                        newRooms++;
                    }
                }

                if (newRooms > 0)
                {
                    FilterRooms();
                    SaveData();
                    // Example: 5 files of which 3 are already known gives "Found 5 files, imported
                    // 2 new rooms".
                    ToastNotificationService.Instance.ShowSuccess($"Scan complete! Found {worldFiles.Length} files, imported {newRooms} new rooms", 3000);
                }
                else if (worldFiles.Length > 0)
                {
                    ToastNotificationService.Instance.ShowInfo($"Scan complete! Found {worldFiles.Length} files, but no new rooms", 3000);
                }
                else
                {
                    ToastNotificationService.Instance.ShowWarning("No .world files found in folder", 4000);
                }
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Scan Room Folder Operation");
                ToastNotificationService.Instance.ShowError($"Failed to scan folder: {ex.Message}", 5000);
            }
        }

        public void PerformIntelligentRoomAutoScan()
        {
            if (!_settings.AutoScanRoomsOnStartup) return;

            try
            {
                // Same discovery rule as ScanRoomFolder but silent: a missing setting or folder
                // just returns, and no toast is shown.
                if (string.IsNullOrEmpty(_settings.DefaultRoomFolder)) return;
                if (!Directory.Exists(_settings.DefaultRoomFolder)) return;

                var worldFiles = Directory.GetFiles(_settings.DefaultRoomFolder, "*.world", SearchOption.AllDirectories);
                var existingWorldFiles = Rooms.Select(r => r.WorldFilePath?.ToLowerInvariant()).ToHashSet();
                var newRooms = 0;

                foreach (var file in worldFiles)
                {
                    if (!existingWorldFiles.Contains(file.ToLowerInvariant()))
                    {
                        var room = new Room
                        {
                            Name = Path.GetFileNameWithoutExtension(file),
                            Category = RoomCategory.Home,
                            WorldFilePath = file,
                            DateAdded = DateTime.Now
                        };
                        Rooms.Add(room);
                        newRooms++;
                    }
                }

                if (newRooms > 0)
                {
                    FilterRooms();
                    // Saves only when rooms were added.
                    SaveData();
                }
            }
            catch (Exception ex)
            {
                // Silently fail auto-scan to avoid interrupting app startup
            }
        }

        public async void FilterRooms()
        {
            try
            {
                // Rooms is filtered as a deferred query that runs when the new collection is
                // built, inside the try, so any error leaves FilteredRooms unchanged.
                var filtered = Rooms.AsEnumerable();

                // Filter out version rooms if setting is off
                if (!(_settings?.ShowVersionsInMainView ?? false) && _databaseService != null)
                {
                    try
                    {
                        // Get all room IDs that are versions (linked rooms)
                        var linkedVersionIds = await _databaseService.GetAllLinkedVersionRoomIdsAsync();
                        // Same version-hiding rule as for outfits, using room Ids.
                        filtered = filtered.Where(r => !linkedVersionIds.Contains(r.Id));
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex, "Error filtering out linked room versions");
                        // Continue without filtering versions on error
                    }
                }

                if (!string.IsNullOrEmpty(SearchText))
                {
                    var searchLower = SearchText.ToLower();
                    // Null names and tags count as no match; the category enum's name is searched
                    // too, so "home" finds every room in the Home category.
                    filtered = filtered.Where(r =>
                        (r.Name != null && r.Name.ToLower().Contains(searchLower)) ||
                        (r.Tags != null && r.Tags.ToLower().Contains(searchLower)) ||
                        r.Category.ToString().ToLower().Contains(searchLower));
                }

                if (SelectedRoomCategory.HasValue)
                {
                    // Compares the enum only; rooms have no category-name filter.
                    filtered = filtered.Where(r => r.Category == SelectedRoomCategory.Value);
                }

                if (ShowFavoritesOnly)
                {
                    filtered = filtered.Where(r => r.IsFavorite);
                }

                FilteredRooms = new ObservableCollection<Room>(filtered);
            }
            catch (Exception ex)
            {
                // Silently fail to avoid interrupting user experience
            }
        }

        #endregion

        #region Calendar Event Methods

        private async void AddEvent()
        {
            var dialog = new AddEventDialog();
            dialog.Owner = Application.Current.MainWindow;
            // Only an accepted dialog that also provides an event adds anything.
            if (dialog.ShowDialog() == true && dialog.NewEvent != null)
            {
                AllEvents.Add(dialog.NewEvent);
                // The calendar is refreshed before storage so the new event shows at once.
                UpdateCalendar();
                
                // Save to database if available
                if (_databaseService != null)
                {
                    // Inserted here; SaveData then finds it by Id and updates it.
                    await _databaseService.AddEventAsync(dialog.NewEvent);
                }
                
                SaveData();
            }
        }

        private async void EditEvent(Event evt)
        {
            if (evt == null) return;
            
            var dialog = new EditEventDialog(evt);
            dialog.Owner = Application.Current.MainWindow;
            if (dialog.ShowDialog() == true)
            {
                // The event object passed to the dialog is redrawn and written; nothing is read
                // back from the dialog.
                UpdateCalendar();
                
                // Save to database if available
                if (_databaseService != null)
                {
                    await _databaseService.UpdateEventAsync(evt);
                }
                
                SaveData();
            }
        }

        private async void DeleteEvent(Event evt)
        {
            if (evt == null) return;
            
            // Three cases by kind: a recurring template, a stored modified occurrence, and
            // everything else, where unmodified virtual occurrences are refused.
            if (evt.IsTemplate)
            {
                // Recurring template: remove the template and its modified instances
                if (MessageBox.Show($"Delete recurring event '{evt.Name}'?\n\nThis will delete the template and all modified instances.", 
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (_databaseService != null)
                    {
                        // For a template the database delete runs before the in-memory removal.
                        await _databaseService.DeleteRecurringTemplateAsync(evt.Id);
                    }
                    
                    AllEvents.Remove(evt);
                    // Gathered with ToList before removing, since removing from AllEvents while
                    // enumerating it would throw.
                    var instances = AllEvents.Where(e => e.ParentRecurringEventId == evt.Id).ToList();
                    foreach (var instance in instances)
                    {
                        AllEvents.Remove(instance);
                    }
                    UpdateCalendar();
                    SaveData();
                }
            }
            else if (evt.IsRecurringInstance && !evt.IsVirtual)
            {
                // Modified recurring instance: remove only this occurrence
                if (MessageBox.Show($"Delete this instance of '{evt.Name}'?\n\nOnly this specific occurrence will be deleted.", 
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (_databaseService != null)
                    {
                        // Only this stored occurrence is deleted; the template and the other
                        // occurrences stay.
                        await _databaseService.DeleteEventAsync(evt.Id);
                    }
                    
                    AllEvents.Remove(evt);
                    UpdateCalendar();
                    SaveData();
                }
            }
            else
            {
                if (evt.IsVirtual)
                {
                    MessageBox.Show("This is an unmodified recurring event instance.\n\nTo remove it, delete the recurring event template or edit this instance first.", 
                        "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Information);
                    // A virtual occurrence is refused with an explanation and nothing changes.
                    return;
                }
                
                if (MessageBox.Show($"Are you sure you want to delete event '{evt.Name}'?", 
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    AllEvents.Remove(evt);
                    UpdateCalendar();
                    
                    // Save to database if available
                    if (_databaseService != null)
                    {
                        // For a plain event the in-memory removal and calendar refresh come before
                        // the database delete.
                        await _databaseService.DeleteEventAsync(evt.Id);
                    }
                    
                    SaveData();
                }
            }
        }

        public async Task SaveEventToDatabaseAsync(Event eventItem)
        {
            // Inserts only: AllEvents and the calendar are not touched, and without a database
            // nothing happens.
            if (_databaseService != null)
            {
                await _databaseService.AddEventAsync(eventItem);
            }
        }

        #endregion
    }
}
