/*
 * Moves the app's data from JSON files into a SQLite database through the Entity Framework
 * context. MigrateFromJsonToSqliteAsync creates the database and runs the private steps in a fixed
 * order on one shared context. It saves once at the end, then renames the JSON files it found with
 * a ".migrated" suffix. Categories are saved early so that the outfit step can read them back. The
 * avatar, room, event and settings rows stay pending until the final save, which is why the legacy
 * step also inspects the tracked local entries. BackupJsonFiles and ClearJsonFilesAfterMigration
 * are public helpers that callers invoke separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OutfitManager.Data;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    /// <summary>
    /// Service for migrating from JSON to SQLite
    /// </summary>
    public class DatabaseMigrationService
    {
        /// <summary>
        /// Folder that holds avatars.json, rooms.json, events.json and settings.json; the legacy
        /// appdata.json is read from its parent folder.
        /// </summary>
        private readonly string _dataDirectory;
        /// <summary>
        /// One options instance is shared by every Deserialize call, so the files are read with the
        /// same rules.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        /// <summary>
        /// Builds the data folder path under the user's roaming application-data folder, ending in
        /// 3DXOutfitManager/Data.
        /// </summary>
        public DatabaseMigrationService()
        {
            _dataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "Data"
            );
            
            // Case-insensitive matching lets JSON keys such as "name" or "Name" bind to the same
            // property; WriteIndented only affects serialization, which this class does not
            // perform.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                WriteIndented = true
            };
            // Lets enum properties such as an outfit's Category be read from their names in the
            // JSON files.
            _jsonOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        }

        /// <summary>
        /// Main migration method
        /// </summary>
        public async Task<bool> MigrateFromJsonToSqliteAsync(string databasePath)
        {
            // Any exception from any step, including the final save, is turned into a false
            // result. In that case the JSON files are not renamed, because the rename runs only
            // after the save succeeds.
            try
            {
                // Ensure the database directory exists
                string dbDirectory = Path.GetDirectoryName(databasePath);
                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }
                
                // Create the database context
                var optionsBuilder = new DbContextOptionsBuilder<OutfitManagerDbContext>();
                // The connection string is only the file path. SQLite creates the file when the
                // database is first created.
                optionsBuilder.UseSqlite($"Data Source={databasePath}");
                
                // EnsureCreatedAsync below builds the schema only when the database does not exist
                // yet; an existing database is left as it is.
                using (var context = new OutfitManagerDbContext(optionsBuilder.Options))
                {
                    // Create database if it doesn't exist
                    await context.Database.EnsureCreatedAsync();

                    // Migrate each data type
                    await MigrateCategoriesAsync(context);
                    // The order matters: each file-based step only adds entities to the context.
                    // The legacy step that follows decides whether to run by looking at those
                    // pending additions as well as the stored rows.
                    await MigrateAvatarsAsync(context);
                    await MigrateRoomsAsync(context);
                    await MigrateEventsAsync(context);
                    await MigrateSettingsAsync(context);
                    await MigrateFromLegacyAppDataAsync(context);
                    // This step runs after categories were saved and after any outfits already in
                    // the database are present to be linked.
                    await MigrateOutfitsToCategoriesAsync(context);

                    // Commits every avatar, room, event and settings entity that is still pending
                    // in one save.
                    await context.SaveChangesAsync();
                    
                    // Rename the original JSON files to keep them as backup
                    RenameJsonFilesAfterMigration();
                    
                    return true;
                }
            }
            catch (Exception)
            {
                // Callers learn only that the migration failed, not why.
                return false;
            }
        }

        /// <summary>
        /// Migrate categories from default categories
        /// </summary>
        private async Task MigrateCategoriesAsync(OutfitManagerDbContext context)
        {
            // Check if categories already exist
            if (await context.Categories.CountAsync() == 0)
            {
                // Add default categories
                var defaultCategories = OutfitManager.Models.Category.GetDefaultCategories();
                // Runs only when the Categories table is empty, so repeated runs never duplicate
                // the defaults.
                foreach (var category in defaultCategories)
                {
                    context.Categories.Add(category);
                }
                // Saved immediately rather than at the end, because the outfit step reloads
                // categories from the database with a query that would not see unsaved additions.
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Migrate existing outfits to use CategoryId instead of CategoryName
        /// </summary>
        private async Task MigrateOutfitsToCategoriesAsync(OutfitManagerDbContext context)
        {
            // Find outfits that don't have a CategoryId but have a Category enum value
            var outfitsWithoutCategoryId = await context.Outfits
                .Where(o => o.CategoryId == null)
                .ToListAsync();

            // Outfits whose enum name matches no category keep a null CategoryId, so a later run
            // will pick them up again.
            if (outfitsWithoutCategoryId.Any())
            {
                // All categories are loaded once, so the per-outfit lookup below is an in-memory
                // search instead of one query per outfit.
                var categories = await context.Categories.ToListAsync();
                
                foreach (var outfit in outfitsWithoutCategoryId)
                {
                    // Try to find category by enum value name
                    var categoryName = outfit.Category.ToString();
                    // The match is an exact, case-sensitive string comparison. For example, the
                    // enum value Casual gives "Casual", which matches a category named "Casual"
                    // but not one named "casual".
                    var category = categories.FirstOrDefault(c => c.Name == categoryName);
                    
                    if (category != null)
                    {
                        outfit.CategoryId = category.Id;
                        outfit.CategoryName = category.Name; // For backward compatibility
                    }
                }
                
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Migrate avatars
        /// </summary>
        private async Task MigrateAvatarsAsync(OutfitManagerDbContext context)
        {
            // A missing file is not an error; that data type is simply skipped. The same holds for
            // rooms, events and settings.
            string jsonPath = Path.Combine(_dataDirectory, "avatars.json");
            
            if (!File.Exists(jsonPath))
                return;

            var json = await File.ReadAllTextAsync(jsonPath);
            // A JSON file containing null deserializes to null and is skipped by the check below.
            var avatars = JsonSerializer.Deserialize<List<Avatar>>(json, _jsonOptions);
            
            if (avatars != null)
            {
                // An avatar is added only when no stored row has its Id, which keeps reruns from
                // inserting the same stored avatar twice.
                foreach (var avatar in avatars)
                {
                    // Verificar se o avatar já existe
                    if (!await context.Avatars.AnyAsync(a => a.Id == avatar.Id))
                    {
                        context.Avatars.Add(avatar);
                    }
                }
            }
        }

        /// <summary>
        /// Migrate rooms
        /// </summary>
        private async Task MigrateRoomsAsync(OutfitManagerDbContext context)
        {
            string jsonPath = Path.Combine(_dataDirectory, "rooms.json");
            
            if (!File.Exists(jsonPath))
                return;

            var json = await File.ReadAllTextAsync(jsonPath);
            var rooms = JsonSerializer.Deserialize<List<Room>>(json, _jsonOptions);
            
            if (rooms != null)
            {
                foreach (var room in rooms)
                {
                    // Verificar se a sala já existe
                    if (!await context.Rooms.AnyAsync(r => r.Id == room.Id))
                    {
                        context.Rooms.Add(room);
                    }
                }
            }
        }

        /// <summary>
        /// Migrate events
        /// </summary>
        private async Task MigrateEventsAsync(OutfitManagerDbContext context)
        {
            string jsonPath = Path.Combine(_dataDirectory, "events.json");
            
            if (!File.Exists(jsonPath))
                return;

            var json = await File.ReadAllTextAsync(jsonPath);
            var events = JsonSerializer.Deserialize<List<Event>>(json, _jsonOptions);
            
            if (events != null)
            {
                foreach (var eventItem in events)
                {
                    // Verificar se o evento já existe
                    if (!await context.Events.AnyAsync(e => e.Id == eventItem.Id))
                    {
                        context.Events.Add(eventItem);
                    }
                }
            }
        }

        /// <summary>
        /// Migrate settings
        /// </summary>
        private async Task MigrateSettingsAsync(OutfitManagerDbContext context)
        {
            string jsonPath = Path.Combine(_dataDirectory, "settings.json");
            
            if (!File.Exists(jsonPath))
                return;

            var json = await File.ReadAllTextAsync(jsonPath);
            // Unlike the other files, settings.json holds a single object, not a list.
            var settings = JsonSerializer.Deserialize<Settings>(json, _jsonOptions);
            
            if (settings != null)
            {
                // Check if already exists, if not, add
                bool hasSettings = await context.Settings.AnyAsync();
                // Only the first settings ever migrated are kept. If any settings row already
                // exists, the file's contents are ignored.
                if (!hasSettings)
                {
                    context.Settings.Add(settings);
                }
            }
        }

        /// <summary>
        /// Migrate data from legacy appdata.json file
        /// </summary>
        private async Task MigrateFromLegacyAppDataAsync(OutfitManagerDbContext context)
        {
            // Errors here are swallowed so that a damaged legacy file does not make the whole
            // migration return false.
            try
            {
                // DataManager keeps appdata.json in the app folder, one level above Data.
                string legacyPath = Path.Combine(_dataDirectory, "..", "appdata.json");
                
                if (!File.Exists(legacyPath))
                    return;

                // Check if we already have data in the database, counting what the earlier steps
                // added but have not saved yet
                bool hasData = context.Avatars.Local.Any() || await context.Avatars.AnyAsync();
                // Local holds the entities added earlier in this run but not yet saved. Without
                // it, avatars just read from avatars.json would count as missing and the legacy
                // data would be merged as well. Rooms are not part of this emptiness test.
                if (!hasData)
                {
                    hasData = context.Events.Local.Any() || await context.Events.AnyAsync();
                }

                // Only migrate if database is empty
                if (!hasData)
                {
                    // The legacy file is read only when neither avatars nor events exist, either
                    // saved or pending.
                    string json = await File.ReadAllTextAsync(legacyPath);
                    var appData = JsonSerializer.Deserialize<AppData>(json, _jsonOptions);
                    
                    if (appData?.Avatars != null)
                    {
                        foreach (var avatar in appData.Avatars)
                        {
                            // Each entity is checked against both pending and stored entries, so
                            // legacy entries whose Id is already present in either place are
                            // skipped.
                            if (!context.Avatars.Local.Any(a => a.Id == avatar.Id) && !await context.Avatars.AnyAsync(a => a.Id == avatar.Id))
                            {
                                context.Avatars.Add(avatar);
                            }
                        }
                    }

                    if (appData?.Events != null)
                    {
                        foreach (var evt in appData.Events)
                        {
                            if (!context.Events.Local.Any(e => e.Id == evt.Id) && !await context.Events.AnyAsync(e => e.Id == evt.Id))
                            {
                                context.Events.Add(evt);
                            }
                        }
                    }

                    if (appData?.Rooms != null)
                    {
                        foreach (var room in appData.Rooms)
                        {
                            if (!context.Rooms.Local.Any(r => r.Id == room.Id) && !await context.Rooms.AnyAsync(r => r.Id == room.Id))
                            {
                                context.Rooms.Add(room);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore errors and continue with migration
            }
        }

        /// <summary>
        /// Backup JSON files before migration
        /// </summary>
        public bool BackupJsonFiles()
        {
            try
            {
                // Backups go to Backups/PreSqliteMigration beside the Data folder. Existing copies
                // there are overwritten, so the folder holds the latest backup only.
                string backupDir = Path.Combine(_dataDirectory, "..", "Backups", "PreSqliteMigration");
                Directory.CreateDirectory(backupDir);

                string[] jsonFiles = {
                    "avatars.json",
                    "rooms.json",
                    "events.json",
                    "settings.json",
                    "appdata.json"
                };

                foreach (var file in jsonFiles)
                {
                    string sourcePath = Path.Combine(_dataDirectory, file);
                    if (File.Exists(sourcePath))
                    {
                        string destPath = Path.Combine(backupDir, file);
                        // appdata.json is looked up inside the Data folder here, not in the parent
                        // folder used by the legacy migration step.
                        File.Copy(sourcePath, destPath, true);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clear JSON files after successful migration
        /// </summary>
        public bool ClearJsonFilesAfterMigration()
        {
            try
            {
                // Files are emptied rather than deleted. Files that do not exist are not created.
                string[] jsonFiles = {
                    "avatars.json",
                    "rooms.json",
                    "events.json",
                    "settings.json",
                    "appdata.json"
                };

                foreach (var file in jsonFiles)
                {
                    string path = Path.Combine(_dataDirectory, file);
                    if (File.Exists(path))
                    {
                        // Replace content with empty JSON array for compatibility
                        File.WriteAllText(path, "[]");
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rename JSON files after migration to keep backup but indicate they are no longer used
        /// </summary>
        private void RenameJsonFilesAfterMigration()
        {
            // The catch wraps the whole loop, so an exception on one file also leaves the files
            // after it unrenamed, and nothing is reported to the caller.
            try
            {
                string[] jsonFiles = {
                    "appdata.json",
                    "avatars.json",
                    "events.json",
                    "rooms.json",
                    "settings.json"
                };

                foreach (var file in jsonFiles)
                {
                    string path = Path.Combine(_dataDirectory, file);
                    if (File.Exists(path)) 
                    {
                        string backupPath = Path.Combine(_dataDirectory, file + ".migrated");
                        // The ".migrated" name means a later run no longer finds the file by its
                        // original name and skips that data.
                        File.Move(path, backupPath);
                    }
                }
            }
            catch (Exception)
            {
                // Ignore renaming errors - files may be locked
            }
        }
    }
}
