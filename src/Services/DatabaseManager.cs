/*
 * Locates the application's SQLite database at Data/outfitmanager.db under the roaming AppData
 * folder, creating the Data folder on construction, and hands database creation and JSON import to
 * a DatabaseService and a DatabaseMigrationService it creates and owns. IsDatabaseInitialized
 * checks only that the file exists, and HasJsonData checks for older JSON files by size alone. The
 * async operations report failure as false instead of throwing, and the getters give callers the
 * same service instance and path.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OutfitManager.Data;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    public class DatabaseManager
    {
        private readonly string _databasePath;
        private readonly DatabaseService _databaseService;
        private readonly DatabaseMigrationService _migrationService;

        public DatabaseManager()
        {
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "Data");

            // Ensure directory exists
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            // Same path BackupService builds for the live database, so both act on one file.
            _databasePath = Path.Combine(appDataPath, "outfitmanager.db");
            _databaseService = new DatabaseService();
            _migrationService = new DatabaseMigrationService();
        }

        public bool IsDatabaseInitialized()
        {
            return File.Exists(_databasePath);
        }

        public bool HasJsonData()
        {
            // Check if JSON files exist and have actual data
            string dataDir = Path.GetDirectoryName(_databasePath)!;

            // DataManager keeps appdata.json in the app folder, one level above Data.
            string appDataPath = Path.Combine(dataDir, "..", "appdata.json");
            if (File.Exists(appDataPath))
            {
                var fileInfo = new FileInfo(appDataPath);
                // Only the size is checked, not the content: appdata.json must exceed 1000 bytes
                // to count.
                if (fileInfo.Length > 1000)  // More than empty JSON file
                {
                    return true;
                }
            }

            // Also check for old individual JSON files
            string[] jsonFiles = new[]
            {
                Path.Combine(dataDir, "avatars.json"),
                Path.Combine(dataDir, "rooms.json"),
                Path.Combine(dataDir, "events.json"),
                Path.Combine(dataDir, "settings.json")
            };

            // Any one of the four older files above 10 bytes is enough to report JSON data.
            return jsonFiles.Any(file => File.Exists(file) && new FileInfo(file).Length > 10);
        }

        public async Task<bool> InitializeDatabaseAsync()
        {
            try
            {
                await _databaseService.EnsureDatabaseCreatedAsync();
                return true;
            }
            catch (Exception)
            {
                // Any exception is swallowed and reported as false, so the cause is not passed on.
                return false;
            }
        }

        public async Task<bool> MigrateFromJsonAsync()
        {
            try
            {
                // The migration service receives this path and its own result is returned;
                // exceptions become false.
                return await _migrationService.MigrateFromJsonToSqliteAsync(_databasePath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public DatabaseService GetDatabaseService()
        {
            return _databaseService;
        }

        public string GetDatabasePath()
        {
            return _databasePath;
        }
    }
}
