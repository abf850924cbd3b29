/*
 * Stores the app's avatars, rooms and events as separate JSON files in a Data folder, and copies
 * each saved list file to a Backups folder. The last-used avatar id and mode are kept as keys in
 * settings.json in the same folder. LoadData first checks for the older single-file appdata.json:
 * if it exists and avatars.json does not, the data is split into the new files and the old file is
 * renamed. Otherwise each part is read from its own file. Writes go through SaveToFile, which
 * stores enums as strings. Reads go through LoadFromFile, which treats a missing or blank file as
 * empty but passes parse errors on.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using OutfitManager.Models;
using System.Collections.Generic;

namespace OutfitManager.Services
{
    public class SplitDataManager
    {
        private readonly string _dataDirectory;
        /// <summary>
        /// Holds one copy per data file, overwritten on each save, so only the state from the
        /// latest save is kept.
        /// </summary>
        private readonly string _backupDirectory;
        
        // File names
        private const string LegacyFileName = "appdata.json";

        /// <summary>
        /// Creates Data and Backups on construction so that saves and backups do not fail for a
        /// missing folder.
        /// </summary>
        public SplitDataManager()
        {
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                "3DXOutfitManager");
            
            _dataDirectory = Path.Combine(appDataPath, "Data");
            _backupDirectory = Path.Combine(appDataPath, "Backups");
            
            // Ensure directories exist
            Directory.CreateDirectory(_dataDirectory);
            Directory.CreateDirectory(_backupDirectory);
        }
        
        private string AvatarsPath => Path.Combine(_dataDirectory, "avatars.json");
        private string RoomsPath => Path.Combine(_dataDirectory, "rooms.json");
        private string EventsPath => Path.Combine(_dataDirectory, "events.json");
        /// <summary>
        /// Same file that SettingsService writes; this class edits only its own two keys in it.
        /// </summary>
        private string SettingsPath => Path.Combine(_dataDirectory, "settings.json");
        /// <summary>
        /// Resolves to the 3DXOutfitManager folder itself, one level above Data, because
        /// GetDirectoryName strips the Data segment.
        /// </summary>
        private string LegacyPath => Path.Combine(Path.GetDirectoryName(_dataDirectory) ?? "", LegacyFileName);

        /// <summary>
        /// When migration runs, the legacy data is returned directly instead of rereading the files
        /// just written.
        /// </summary>
        public AppData LoadData()
        {
            // Check if migration is needed
            if (NeedsMigration())
            {
                return MigrateFromLegacyFormat();
            }

            // Load from split files
            return new AppData
            {
                Avatars = LoadAvatars(),
                Rooms = LoadRooms(),
                Events = LoadEvents(),
                LastUsedAvatarId = LoadLastUsedAvatarId(),
                LastUsedMode = LoadLastUsedMode()
            };
        }

        private bool NeedsMigration()
        {
            // avatars.json acts as the done marker: once it exists the legacy file is ignored,
            // even if it is still present.
            return File.Exists(LegacyPath) && !File.Exists(AvatarsPath);
        }

        /// <summary>
        /// On success the legacy file is renamed with a .legacy suffix, so migration does not run
        /// again. A failure is passed on to the caller.
        /// </summary>
        private AppData MigrateFromLegacyFormat()
        {
            try
            {
                var legacyJson = File.ReadAllText(LegacyPath);
                var legacyData = System.Text.Json.JsonSerializer.Deserialize<AppData>(legacyJson);
                
                // A file holding only the JSON null returns empty data without writing or renaming
                // anything, so the check repeats on the next load.
                if (legacyData == null)
                    return new AppData();

                // Save to new split format
                SaveAvatars(legacyData.Avatars ?? new List<Avatar>());
                SaveRooms(legacyData.Rooms ?? new List<Room>());
                SaveEvents(legacyData.Events ?? new List<Event>());
                SaveLastUsedAvatarId(legacyData.LastUsedAvatarId);
                SaveLastUsedMode(legacyData.LastUsedMode);
                
                // Backup legacy file before removing
                var legacyBackupPath = LegacyPath + ".legacy";
                if (File.Exists(legacyBackupPath))
                    File.Delete(legacyBackupPath);
                // An existing .legacy file is deleted first because File.Move without an overwrite
                // flag throws when the target exists.
                File.Move(LegacyPath, legacyBackupPath);
                
                return legacyData;
            }
            catch (Exception)
            {
                // Migration failed: a partly written avatars.json would mark it done, so it is
                // removed and the legacy file is migrated again on the next load
                if (File.Exists(AvatarsPath))
                    File.Delete(AvatarsPath);
                throw;
            }
        }

        /// <summary>
        /// A missing or blank avatars.json gives an empty list; a parse error propagates.
        /// </summary>
        public List<Avatar> LoadAvatars()
        {
            return LoadFromFile<List<Avatar>>(AvatarsPath) ?? new List<Avatar>();
        }

        public List<Room> LoadRooms()
        {
            try
            {
                var result = LoadFromFile<List<Room>>(RoomsPath);
                return result ?? new List<Room>();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<Event> LoadEvents()
        {
            return LoadFromFile<List<Event>>(EventsPath) ?? new List<Event>();
        }

        public Guid? LoadLastUsedAvatarId()
        {
            // Values come back as JsonElement because the dictionary holds object; only a string
            // holding a valid Guid is accepted. An unreadable settings file, as in
            // LoadLastUsedMode, gives no id rather than stopping the data load.
            try
            {
                var settings = LoadFromFile<Dictionary<string, object>>(SettingsPath);
                if (settings?.ContainsKey("LastUsedAvatarId") == true)
                {
                    var value = settings["LastUsedAvatarId"];
                    if (value is JsonElement jsonElement)
                    {
                        if (jsonElement.ValueKind == JsonValueKind.String && 
                            Guid.TryParse(jsonElement.GetString(), out var guid))
                        {
                            return guid;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Missing or empty files return null and callers substitute empty collections. A malformed
        /// or unreadable file is passed on to the caller, so a later save cannot overwrite it.
        /// </summary>
        private T? LoadFromFile<T>(string filePath) where T : class
        {
            try
            {
                if (!File.Exists(filePath))
                    return null;

                var json = File.ReadAllText(filePath);
                // Blank content, such as an empty file, is read as missing rather than as a JSON
                // error.
                if (string.IsNullOrWhiteSpace(json))
                    return null;

                // Try deserializing with special handling for string-encoded enums
                var deserializeOptions = new JsonSerializerOptions()
                {
                    Converters = { new JsonStringEnumConverter() }
                };
                
                return System.Text.Json.JsonSerializer.Deserialize<T>(json, deserializeOptions);
            }
            catch (JsonException)
            {
                // JSON parsing error - not to be read as missing data
                throw;
            }
            catch (Exception)
            {
                // Other errors (file access, etc.)
                throw;
            }
        }

        public void RepairRoomsFile()
        {
        }

        // Save methods
        public void SaveData(AppData appData)
        {
            SaveAvatars(appData.Avatars ?? new List<Avatar>());
            SaveRooms(appData.Rooms ?? new List<Room>());
            SaveEvents(appData.Events ?? new List<Event>());
            SaveLastUsedAvatarId(appData.LastUsedAvatarId);
            SaveLastUsedMode(appData.LastUsedMode);
        }

        public void SaveAvatars(List<Avatar> avatars)
        {
            SaveToFile(AvatarsPath, avatars);
            // The backup is taken after the write, so it mirrors the file just saved, not the
            // previous version.
            BackupFile(AvatarsPath);
        }

        public void SaveRooms(List<Room> rooms)
        {
            SaveToFile(RoomsPath, rooms);
            BackupFile(RoomsPath);
        }

        public void SaveEvents(List<Event> events)
        {
            SaveToFile(EventsPath, events);
            BackupFile(EventsPath);
        }

        public void SaveLastUsedAvatarId(Guid? avatarId)
        {
            // Reading the whole dictionary and writing it back keeps every other key in
            // settings.json, including those of SettingsService, because unknown values survive as
            // JsonElement. A malformed settings file throws here.
            var settings = LoadFromFile<Dictionary<string, object>>(SettingsPath) ?? new Dictionary<string, object>();
            
            // A null id leaves any stored id in place rather than removing it.
            if (avatarId.HasValue)
            {
                settings["LastUsedAvatarId"] = avatarId.Value.ToString();
            }
            
            SaveToFile(SettingsPath, settings);
        }

        public AppMode LoadLastUsedMode()
        {
            try
            {
                var settings = LoadFromFile<Dictionary<string, object>>(SettingsPath);
                if (settings?.ContainsKey("LastUsedMode") == true)
                {
                    var value = settings["LastUsedMode"];
                    if (value is JsonElement jsonElement)
                    {
                        if (jsonElement.ValueKind == JsonValueKind.Number)
                        {
                            // Accepts the numeric form as well as the name written by
                            // SaveLastUsedMode. A number that does not fit an Int32 throws, and
                            // the catch falls back to Outfits.
                            return (AppMode)jsonElement.GetInt32();
                        }
                        else if (jsonElement.ValueKind == JsonValueKind.String && 
                                Enum.TryParse<AppMode>(jsonElement.GetString(), out var mode))
                        {
                            return mode;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // If anything goes wrong, default to Outfits mode
            }
            
            return AppMode.Outfits; // Default to Outfits mode
        }

        public void SaveLastUsedMode(AppMode mode)
        {
            var settings = LoadFromFile<Dictionary<string, object>>(SettingsPath) ?? new Dictionary<string, object>();
            // Written as the enum name, for example Outfits, which LoadLastUsedMode parses back
            // with Enum.TryParse.
            settings["LastUsedMode"] = mode.ToString();
            SaveToFile(SettingsPath, settings);
        }

        private void SaveToFile<T>(string filePath, T data)
        {
            try
            {
                var options = new JsonSerializerOptions 
                { 
                    WriteIndented = true,
                    Converters = { new JsonStringEnumConverter() }
                };
                
                var json = System.Text.Json.JsonSerializer.Serialize(data, options);
                // Serializing before the stream opens means a serialization error leaves the old
                // file intact. FileMode.Create truncates an existing file, and FileShare.None
                // blocks other opens until the writer is disposed.
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(fileStream))
                {
                    writer.Write(json);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void BackupFile(string filePath)
        {
            try
            {
                // Backup failures are swallowed, so a save that wrote its file is not reported as
                // failed.
                if (!File.Exists(filePath)) return;

                var fileName = Path.GetFileName(filePath);
                // A fixed name per file, such as events.json.backup, so each backup replaces the
                // previous one.
                var backupPath = Path.Combine(_backupDirectory, $"{fileName}.backup");
                
                File.Copy(filePath, backupPath, true);
            }
            catch (Exception)
            {
            }
        }

        // Utility methods
        public bool HasLegacyData()
        {
            // True while appdata.json is still present, before migration renames it.
            return File.Exists(LegacyPath);
        }

        public long GetTotalDataSize()
        {
            long totalSize = 0;
            // Covers the four split files only; the legacy file and the backups are not counted.
            var files = new[] { AvatarsPath, RoomsPath, EventsPath, SettingsPath };
            
            foreach (var file in files)
            {
                if (File.Exists(file))
                    totalSize += new FileInfo(file).Length;
            }
            
            return totalSize;
        }

        public Dictionary<string, long> GetFileSizes()
        {
            // Keys are bare file names. Files that do not exist are left out rather than given a
            // size of zero.
            var sizes = new Dictionary<string, long>();
            
            if (File.Exists(AvatarsPath))
                sizes["avatars.json"] = new FileInfo(AvatarsPath).Length;
            if (File.Exists(RoomsPath))
                sizes["rooms.json"] = new FileInfo(RoomsPath).Length;
            if (File.Exists(EventsPath))
                sizes["events.json"] = new FileInfo(EventsPath).Length;
            if (File.Exists(SettingsPath))
                sizes["settings.json"] = new FileInfo(SettingsPath).Length;
                
            return sizes;
        }
    }
}
