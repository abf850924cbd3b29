/*
 * Holds the application's user preferences as a bindable object serialized to JSON under camelCase
 * names, covering scan folders, confirmations, view options, sounds, notifications, clock format
 * and backups. Every setter stores the value and raises PropertyChanged. Some setters normalise
 * input: the folder and backup paths turn null into an empty string, and SoundVolume is clamped.
 * The constructor fills in a default backup folder that later deserialized values can replace.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace OutfitManager.Models
{
    public class Settings : INotifyPropertyChanged
    {
        public Settings()
        {
            // Default backup location: %AppData%\3DXOutfitManager\Backups
            var defaultLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "3DXOutfitManager", "Backups");
            // Field initializers run before the constructor body, so _backupLocation is still the
            // empty string here and always receives the AppData path. A BackupLocation in the JSON
            // then overwrites it through the setter.
            if (string.IsNullOrWhiteSpace(_backupLocation))
            {
                _backupLocation = defaultLocation;
            }
        }
        [JsonPropertyName("defaultAvatarFolder")]
        public string DefaultAvatarFolder 
        { 
            get => _defaultAvatarFolder; 
            set { _defaultAvatarFolder = value; OnPropertyChanged(); } 
        }
        private string _defaultAvatarFolder = string.Empty;

        [JsonPropertyName("autoScanOnStartup")]
        public bool AutoScanOnStartup 
        { 
            get => _autoScanOnStartup; 
            set { _autoScanOnStartup = value; OnPropertyChanged(); } 
        }
        private bool _autoScanOnStartup = false;

        [JsonPropertyName("defaultRoomFolder")]
        public string DefaultRoomFolder 
        { 
            get => _defaultRoomFolder; 
            // Null becomes an empty string; DefaultAvatarFolder's setter has no such coercion and
            // stores null as given.
            set { _defaultRoomFolder = value ?? string.Empty; OnPropertyChanged(); } 
        }
        private string _defaultRoomFolder = string.Empty;

        [JsonPropertyName("autoScanRoomsOnStartup")]
        public bool AutoScanRoomsOnStartup 
        { 
            get => _autoScanRoomsOnStartup; 
            set { _autoScanRoomsOnStartup = value; OnPropertyChanged(); } 
        }
        private bool _autoScanRoomsOnStartup = false;

        [JsonPropertyName("developmentMode")]
        public bool DevelopmentMode 
        { 
            get => _developmentMode; 
            set { _developmentMode = value; OnPropertyChanged(); } 
        }
        private bool _developmentMode = false;

        [JsonPropertyName("confirmDelete")]
        public bool ConfirmDelete
        {
            get => _confirmDelete;
            set { _confirmDelete = value; OnPropertyChanged(); }
        }
        private bool _confirmDelete = true;

        [JsonPropertyName("confirmRename")]
        public bool ConfirmRename
        {
            get => _confirmRename;
            set { _confirmRename = value; OnPropertyChanged(); }
        }
        private bool _confirmRename = true;

        [JsonPropertyName("showVersionsInMainView")]
        public bool ShowVersionsInMainView 
        { 
            get => _showVersionsInMainView; 
            set { _showVersionsInMainView = value; OnPropertyChanged(); } 
        }
        private bool _showVersionsInMainView = false;

        [JsonPropertyName("lastScanTime")]
        public DateTime LastScanTime 
        { 
            get => _lastScanTime; 
            set { _lastScanTime = value; OnPropertyChanged(); } 
        }
        /// <summary>
        /// Starts at DateTime.MinValue until a scan time is stored.
        /// </summary>
        private DateTime _lastScanTime = DateTime.MinValue;

        [JsonPropertyName("lastUsedAvatarId")]
        public Guid? LastUsedAvatarId 
        { 
            get => _lastUsedAvatarId; 
            set { _lastUsedAvatarId = value; OnPropertyChanged(); } 
        }
        private Guid? _lastUsedAvatarId;

        [JsonPropertyName("currentMode")]
        public AppMode CurrentMode 
        { 
            get => _currentMode; 
            set { _currentMode = value; OnPropertyChanged(); } 
        }
        /// <summary>
        /// No initializer, so a new Settings starts at AppMode's zero value.
        /// </summary>
        private AppMode _currentMode;

        // Sound Settings
        [JsonPropertyName("enableUISounds")]
        public bool EnableUISounds 
        { 
            get => _enableUISounds; 
            set { _enableUISounds = value; OnPropertyChanged(); } 
        }
        private bool _enableUISounds = true;

        [JsonPropertyName("soundVolume")]
        public double SoundVolume 
        { 
            get => _soundVolume; 
            // Keeps the stored volume within 0.0–1.0, e.g. 1.5 is stored as 1.0 and -0.2 as 0.0;
            // the default is 0.7.
            set { _soundVolume = Math.Clamp(value, 0.0, 1.0); OnPropertyChanged(); } 
        }
        private double _soundVolume = 0.7;

        [JsonPropertyName("enableNotificationSounds")]
        public bool EnableNotificationSounds 
        { 
            get => _enableNotificationSounds; 
            set { _enableNotificationSounds = value; OnPropertyChanged(); } 
        }
        private bool _enableNotificationSounds = true;

        [JsonPropertyName("enableNotifications")]
        public bool EnableNotifications 
        { 
            get => _enableNotifications; 
            set { _enableNotifications = value; OnPropertyChanged(); } 
        }
        private bool _enableNotifications = true;

        [JsonPropertyName("notificationTiming")]
        public NotificationTiming NotificationTiming 
        { 
            get => _notificationTiming; 
            set { _notificationTiming = value; OnPropertyChanged(); } 
        }
        /// <summary>
        /// Defaults to NotificationTiming.OneHour; notifications and their sounds are both on by
        /// default.
        /// </summary>
        private NotificationTiming _notificationTiming = NotificationTiming.OneHour;


        [JsonPropertyName("use12HourClock")]
        public bool Use12HourClock 
        { 
            get => _use12HourClock; 
            set { _use12HourClock = value; OnPropertyChanged(); } 
        }
        /// <summary>
        /// Defaults to false (24-hour). Event's formatted time properties read this flag from
        /// loaded settings each time they are evaluated.
        /// </summary>
        private bool _use12HourClock;

            [JsonPropertyName("autoBackupEnabled")]
            public bool AutoBackupEnabled 
            { 
                get => _autoBackupEnabled; 
                set { _autoBackupEnabled = value; OnPropertyChanged(); } 
            }
            private bool _autoBackupEnabled = false;

            [JsonPropertyName("backupLocation")]
            public string BackupLocation 
            { 
                get => _backupLocation; 
                // Null is stored as an empty string, which does not restore the AppData default
                // set in the constructor.
                set { _backupLocation = value ?? string.Empty; OnPropertyChanged(); } 
            }
            private string _backupLocation = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Uses CallerMemberName, so each setter's call without an argument reports its own
        /// property name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
