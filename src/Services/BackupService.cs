/*
 * Copies the application's SQLite database file into a backup folder, restores it from a chosen
 * copy, lists the copies and deletes them. Every copy or replacement is preceded by FlushDatabase,
 * which closes pooled connections so the main file holds all committed changes, and
 * ValidateDatabase decides whether a file is usable as a source. Automatic copies run only when
 * the database validates, has changed since the newest automatic copy and the drive has room;
 * afterwards RotateAutoBackups keeps the newest five and renames the rest with a ".deleted"
 * suffix. File names carry a second-resolution timestamp that ParseTimestampFromFilename reads
 * back for ordering, with file creation time as the fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using OutfitManager.Models;

namespace OutfitManager.Services
{
    /// <summary>
    /// Holds only two paths fixed at construction, so instances share no state beyond the files on
    /// disk and SQLite's global connection pools, which the static FlushDatabase clears for
    /// everyone.
    /// </summary>
    public class BackupService
    {
        /// <summary>
        /// Fixed location of the live database under the roaming AppData folder; the Settings
        /// passed to the constructor cannot change it.
        /// </summary>
        private readonly string _databasePath;
        /// <summary>
        /// Either Settings.BackupLocation, used as given, or the Backups folder beside Data; every
        /// listing, rotation and emergency copy uses this one folder.
        /// </summary>
        private readonly string _backupDirectory;
        /// <summary>
        /// Applies only to files named backup_auto_*; manual and before-restore copies are never
        /// rotated.
        /// </summary>
        private const int MaxAutoBackups = 5;

        /// <summary>
        /// A null settings object or a blank BackupLocation selects the default folder. The folder
        /// is created here, so it exists before any file is written to it; a folder that cannot be
        /// created makes the constructor throw.
        /// </summary>
        public BackupService(Settings? settings = null)
        {
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager"
            );

            _databasePath = Path.Combine(appDataPath, "Data", "outfitmanager.db");

            string defaultBackupDir = Path.Combine(appDataPath, "Backups");
            string? customPath = settings?.BackupLocation;
            _backupDirectory = string.IsNullOrWhiteSpace(customPath) ? defaultBackupDir : customPath;
            Directory.CreateDirectory(_backupDirectory);
        }

        /// <summary>
        /// Returns true when there is no earlier automatic copy or the database was last written no
        /// earlier than one second before the newest copy's time. With a copy named for 12:00:10, a
        /// write at 12:00:09.5 counts as changed and one at 12:00:08 does not; the second of slack
        /// covers names truncated to whole seconds. A missing database returns false, and any error
        /// returns true so a copy is still attempted.
        /// </summary>
        private bool HasDatabaseChangedSinceLastBackup()
        {
            try
            {
                if (!File.Exists(_databasePath))
                {
                    return false;
                }

                var dbInfo = new FileInfo(_databasePath);
                // LastWriteTime is local time, the same clock as the DateTime.Now used in file
                // names, so the two compare directly.
                var dbModified = dbInfo.LastWriteTime;

                // Only automatic copies count; a manual or before-restore copy does not suppress
                // the next automatic one.
                var existingBackups = Directory.GetFiles(_backupDirectory, "backup_auto_*.db");
                if (!existingBackups.Any())
                {
                    return true;
                }

                // Compute latest backup time from filename (fallback to file creation time).
                var latestBackup = existingBackups
                    .Select(path => new
                    {
                        Path = path,
                        Created = ParseTimestampFromFilename(Path.GetFileName(path)) ?? new FileInfo(path).CreationTime
                    })
                    .OrderByDescending(x => x.Created)
                    .FirstOrDefault();

                if (latestBackup == null)
                {
                    return true;
                }

                // If DB was modified after the latest backup was created, we need a new backup.
                return dbModified > latestBackup.Created.AddSeconds(-1);
            }
            catch (Exception)
            {
                // If we can't check, assume database changed to be safe.
                return true;
            }
        }

        /// <summary>
        /// Steps run in this order: flush pooled connections so the file on disk is complete,
        /// validate it, skip if unchanged, check space, copy, then rotate. Returns false both when
        /// a step declines and when anything throws, so the result alone does not tell a skip from
        /// an error. A second call within the same second builds the same name, and the copy with
        /// overwrite false then throws, which yields false.
        /// </summary>
        public async Task<bool> CreateAutoBackupAsync()
        {
            try
            {
                // Must come before validation and the copy: with WAL mode, recent commits may sit
                // in the -wal file, and copying only the main file would leave them out.
                FlushDatabase();
                // Keeps a damaged or empty database from becoming one of the five rotated copies
                // and pushing out an older good one.
                if (!ValidateDatabase(_databasePath))
                {
                    return false;
                }

                if (!HasDatabaseChangedSinceLastBackup())
                {
                    return false;
                }

                if (!EnsureFreeSpaceForBackup(_databasePath, _backupDirectory))
                {
                    return false;
                }

                // Local time to the second in yyyy-MM-dd_HH-mm-ss form, the exact format
                // ParseTimestampFromFilename expects; changing one without the other breaks
                // ordering and rotation.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                string backupFileName = $"backup_auto_{timestamp}.db";
                string backupPath = Path.Combine(_backupDirectory, backupFileName);

                // The copy runs on a thread-pool thread so a UI caller is not blocked while a
                // large file is copied.
                await Task.Run(() => File.Copy(_databasePath, backupPath, overwrite: false));

                // Rotation follows the copy so the new file is counted among the five kept.
                RotateAutoBackups();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the automatic path, this neither validates the database nor checks for changes,
        /// and it reports problems by throwing rather than returning false: IOException for low
        /// space or an existing name, and whatever the copy throws. The space check treats a
        /// missing database as enough space, so that case surfaces when the copy throws.
        /// </summary>
        public async Task<bool> CreateManualBackupAsync(string? customName = null)
        {
            try
            {
                if (!EnsureFreeSpaceForBackup(_databasePath, _backupDirectory))
                {
                    throw new IOException("Insufficient disk space for backup");
                }

                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                string fileName;

                // Invalid characters split the name and the pieces are joined with underscores, so
                // "work:old?" becomes "work_old". A name made only of invalid characters becomes
                // empty, giving backup_manual_.db.
                if (!string.IsNullOrWhiteSpace(customName))
                {
                    // Sanitize custom name - allow spaces and other valid Windows filename characters
                    string sanitized = string.Join(
                        "_",
                        customName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)
                    );
                    // A custom name carries no timestamp, so listings usually date this file by
                    // its creation time; only a name whose last two underscore parts form the
                    // timestamp format is dated by its name.
                    fileName = $"backup_manual_{sanitized}.db";
                }
                else
                {
                    fileName = $"backup_manual_{timestamp}.db";
                }

                string backupPath = Path.Combine(_backupDirectory, fileName);

                // Checked first so an existing backup is never overwritten; the copy below also
                // passes overwrite false, which throws if a file of that name appears in between.
                if (File.Exists(backupPath))
                {
                    throw new IOException($"Backup file already exists: {fileName}");
                }

                // Flushed right before the copy so commits made while the name was built are also
                // in the file copied.
                FlushDatabase();
                await Task.Run(() => File.Copy(_databasePath, backupPath, overwrite: false));

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The database runs in WAL mode and the pooled connections stay open, so recent changes
        /// sit in the -wal file. Closing them writes those changes into the database file and
        /// removes the -wal file, so the file alone can be copied, replaced or deleted.
        /// </summary>
        public static void FlushDatabase()
        {
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// Replaces the live database with a validated backup. Before overwriting, the current
        /// database, if present, is copied to backup_before_restore_&lt;timestamp&gt;.db in the
        /// backup folder, replacing any file of that name, so the restore can be undone from the
        /// listing, where it shows as a Manual entry dated by its name. The live database itself is
        /// not validated before that copy. Errors reach the caller; a failure after the emergency
        /// copy leaves that copy in place.
        /// </summary>
        public async Task<bool> RestoreBackupAsync(string backupFilePath)
        {
            try
            {
                if (!ValidateDatabase(backupFilePath))
                {
                    throw new InvalidOperationException("Backup file is invalid or corrupted");
                }

                string emergencyBackup = Path.Combine(
                    _backupDirectory,
                    $"backup_before_restore_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.db"
                );

                // Flushing before both copies makes the emergency copy hold all committed changes
                // and leaves no open connection on the file being replaced.
                FlushDatabase();
                if (File.Exists(_databasePath))
                {
                    File.Copy(_databasePath, emergencyBackup, overwrite: true);
                }

                await Task.Run(() => File.Copy(backupFilePath, _databasePath, overwrite: true));

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists every *.db file in the backup folder without opening any of them, so IsValid is
        /// always true here; GetAllBackups builds the same list with a real check. Any name not
        /// starting with backup_auto_, including before-restore copies, is typed Manual. Sorted
        /// newest first by name timestamp, else creation time.
        /// </summary>
        public List<BackupInfo> GetAllBackupsFast()
        {
            Directory.CreateDirectory(_backupDirectory);

            // Files that rotation renamed to *.db.deleted are left out.
            var backupFiles = Directory.GetFiles(_backupDirectory, "*.db")
                .Where(f => !f.EndsWith(".deleted", StringComparison.OrdinalIgnoreCase))
                .ToList();

            var backups = new List<BackupInfo>();

            foreach (var filePath in backupFiles)
            {
                var fileInfo = new FileInfo(filePath);
                var fileName = fileInfo.Name;

                var type = fileName.StartsWith("backup_auto_")
                    ? BackupType.Auto
                    : BackupType.Manual;

                // Prefer filename timestamp; fallback to file creation time
                var createdDate = ParseTimestampFromFilename(fileName) ?? fileInfo.CreationTime;

                backups.Add(new BackupInfo
                {
                    FilePath = filePath,
                    FileName = fileName,
                    CreatedDate = createdDate,
                    FileSize = fileInfo.Length,
                    Type = type,
                    IsValid = true  // Skip validation for faster loading - assume valid
                });
            }

            return backups.OrderByDescending(b => b.CreatedDate).ToList();
        }

        /// <summary>
        /// Same list as GetAllBackupsFast, but each file is opened read-only and passed through
        /// ValidateDatabase, which runs a full integrity check, so the time grows with the number
        /// and size of files; the 10 ms pause per file alone adds half a second for 50 files. A
        /// file that throws during validation is still listed, with IsValid false.
        /// </summary>
        public List<BackupInfo> GetAllBackups()
        {
            Directory.CreateDirectory(_backupDirectory);

            var backupFiles = Directory.GetFiles(_backupDirectory, "*.db")
                .Where(f => !f.EndsWith(".deleted", StringComparison.OrdinalIgnoreCase))
                .ToList();

            var backups = new List<BackupInfo>();

            foreach (var filePath in backupFiles)
            {
                var fileInfo = new FileInfo(filePath);
                var fileName = fileInfo.Name;

                var type = fileName.StartsWith("backup_auto_")
                    ? BackupType.Auto
                    : BackupType.Manual;

                var createdDate = ParseTimestampFromFilename(fileName) ?? fileInfo.CreationTime;

                bool isValid;
                try
                {
                    isValid = ValidateDatabase(filePath);
                    // Small delay to ensure file handles are released before next file access
                    System.Threading.Thread.Sleep(10);
                }
                catch
                {
                    isValid = false;
                }

                backups.Add(new BackupInfo
                {
                    FilePath = filePath,
                    FileName = fileName,
                    CreatedDate = createdDate,
                    FileSize = fileInfo.Length,
                    Type = type,
                    IsValid = isValid
                });
            }

            // Force garbage collection to ensure all SQLite connections are fully disposed
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return backups.OrderByDescending(b => b.CreatedDate).ToList();
        }
        /// <summary>
        /// A blank path or a missing file returns silently. Otherwise it closes pooled connections
        /// to the file, forces two full collections with finalizers in between, waits 200 ms, then
        /// tries up to ten times. Waits between attempts start at 200 ms and double up to 2000 ms:
        /// 200, 400, 800, 1600, then 2000 for the rest, about 13 seconds over nine waits. The last
        /// attempt rethrows, or throws IOException when the file still tests as locked.
        /// </summary>
        public void DeleteBackup(string backupFilePath)
        {
            if (string.IsNullOrWhiteSpace(backupFilePath))
                return;

            if (!File.Exists(backupFilePath))
                return;

            // Force close any SQLite connections to this file
            ForceCloseConnections(backupFilePath);
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);

            // Wait for file handles to be fully released
            System.Threading.Thread.Sleep(200);

            int maxAttempts = 10;
            int delayMs = 200;

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    var fileInfo = new FileInfo(backupFilePath);
                    // Another process may have removed the file since the previous attempt, which
                    // counts as success.
                    if (!fileInfo.Exists)
                        return;

                    // Remove any read-only attributes
                    if (fileInfo.IsReadOnly)
                    {
                        // File.Delete refuses a read-only file, so the attribute is cleared before
                        // the delete.
                        fileInfo.IsReadOnly = false;
                    }

                    // Check if file is locked before trying to delete
                    if (IsFileLocked(backupFilePath))
                    {
                        // A locked file is not passed to File.Delete; the loop waits and retries,
                        // and on the final attempt the lock becomes an IOException naming the
                        // path.
                        if (attempt < maxAttempts - 1)
                        {
                            System.Threading.Thread.Sleep(delayMs);
                            delayMs = Math.Min(delayMs * 2, 2000);
                            continue;
                        }
                        else
                        {
                            throw new IOException($"The file is locked and cannot be deleted: {backupFilePath}");
                        }
                    }

                    // If the delete returns but the file is still present, the loop moves to the
                    // next attempt without waiting; if that lasts through all ten attempts, the
                    // method returns without an error.
                    File.Delete(backupFilePath);

                    // Verify deletion succeeded
                    if (!File.Exists(backupFilePath))
                        return;
                }
                // Sharing (0x80070020) and lock (0x80070021) violations are matched by code, as the
                // message text follows the system's language.
                catch (IOException ioEx) when (ioEx.HResult == unchecked((int)0x80070020) || ioEx.HResult == unchecked((int)0x80070021))
                {
                    if (attempt < maxAttempts - 1)
                    {
                        System.Threading.Thread.Sleep(delayMs);
                        delayMs = Math.Min(delayMs * 2, 2000);
                        // Extra collections run after attempts 0, 2, 4, 6 and 8, giving finalizers
                        // another chance to release handles.
                        if (attempt % 2 == 0)
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denied gets the same backoff, without the extra collections.
                    if (attempt < maxAttempts - 1)
                    {
                        System.Threading.Thread.Sleep(delayMs);
                        delayMs = Math.Min(delayMs * 2, 2000);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Opens a read-only connection to the file, then empties the pool for that connection
        /// string, which also closes the idle connections ValidateDatabase left there, and swallows
        /// every error. It cannot close connections held elsewhere.
        /// </summary>
        private void ForceCloseConnections(string dbPath)
        {
            try
            {
                using (var connection = new SqliteConnection($"Data Source={dbPath};Mode=ReadOnly"))
                {
                    connection.Open();

                    // Execute a simple query to ensure connection is active
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT 1";
                        command.ExecuteScalar();
                    }

                    // Close connection explicitly; clearing the pool keeps it from holding the file open
                    connection.Close();
                    SqliteConnection.ClearPool(connection);
                }

                System.Threading.Thread.Sleep(50);
            }
            catch
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Opening for read-write with no sharing succeeds only when no other handle is open on the
        /// file, and the stream is closed at once. Any IOException, a missing file included, or
        /// denied access counts as locked.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false; // File is not locked
                }
            }
            catch (IOException)
            {
                return true; // File is locked
            }
            catch (UnauthorizedAccessException)
            {
                return true; // File is locked or access denied
            }
        }

        /// <summary>
        /// Keeps the five newest automatic copies by name timestamp and renames the rest to
        /// &lt;name&gt;.db.deleted, first removing an earlier file of that name. With seven
        /// automatic copies, the two oldest are renamed. Renamed files drop out of every listing
        /// here but stay on disk. A failure on one file is swallowed so the others are still
        /// processed.
        /// </summary>
        private void RotateAutoBackups()
        {
            try
            {
                var autoBackups = Directory.GetFiles(_backupDirectory, "backup_auto_*.db")
                    .Where(f => !f.EndsWith(".deleted", StringComparison.OrdinalIgnoreCase))
                    .Select(p => new
                    {
                        Path = p,
                        // Prefer filename timestamp; fallback if parsing fails
                        Created = ParseTimestampFromFilename(Path.GetFileName(p)) ?? new FileInfo(p).CreationTime
                    })
                    .OrderByDescending(x => x.Created)
                    .ToList();

                if (autoBackups.Count > MaxAutoBackups)
                {
                    var backupsToDelete = autoBackups.Skip(MaxAutoBackups);

                    foreach (var backup in backupsToDelete)
                    {
                        try
                        {
                            string deletedPath = backup.Path + ".deleted";
                            if (File.Exists(deletedPath))
                            {
                                File.Delete(deletedPath);
                            }
                            File.Move(backup.Path, deletedPath);
                        }
                        catch (Exception)
                        {
                            // Silently fail - backup rotation is non-critical
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Silently fail - backup rotation is non-critical
            }
        }

        /// <summary>
        /// Takes the last two underscore-separated parts of the name without extension and parses
        /// them exactly as yyyy-MM-dd_HH-mm-ss with the current culture. Names with fewer than four
        /// parts, or whose last two parts do not fit the format, give null: backup_manual_work_old
        /// yields "work_old", which fails, so callers fall back to creation time.
        /// </summary>
        private static DateTime? ParseTimestampFromFilename(string fileName)
        {
            // Expected format: backup_auto_YYYY-MM-DD_HH-mm-ss.db or backup_manual_... .db
            try
            {
                var name = Path.GetFileNameWithoutExtension(fileName); // backup_auto_2025-09-29_13-23-15
                var parts = name.Split('_');
                if (parts.Length >= 4)
                {
                    var datePart = parts[^2];                  // 2025-09-29
                    var timePart = parts[^1];                  // 13-23-15
                    var full = $"{datePart}_{timePart}";       // 2025-09-29_13-23-15
                    if (DateTime.TryParseExact(full, "yyyy-MM-dd_HH-mm-ss", null, System.Globalization.DateTimeStyles.None, out var dt))
                        return dt;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Needs strictly more free space than the database size plus 10 MiB: a 30 MiB database
        /// needs over 40 MiB (41,943,040 bytes) free on the target drive. The drive is found by
        /// matching the folder's root, such as C:\, to a drive name; when no drive matches, the
        /// root is empty or anything throws, a missing database included, it returns true and lets
        /// the copy go ahead.
        /// </summary>
        private static bool EnsureFreeSpaceForBackup(string dbPath, string targetDirectory)
        {
            try
            {
                long sizeBytes = new FileInfo(dbPath).Length;
                var driveRoot = Path.GetPathRoot(Path.GetFullPath(targetDirectory)) ?? Path.GetPathRoot(targetDirectory);
                if (string.IsNullOrEmpty(driveRoot))
                    return true; // Cannot determine, proceed

                var drives = DriveInfo.GetDrives();
                var drive = drives.FirstOrDefault(d => string.Equals(d.Name, driveRoot, StringComparison.OrdinalIgnoreCase));
                if (drive == null)
                    return true; // Cannot determine, proceed

                // Require free space greater than DB size + 10MB buffer
                const long bufferBytes = 10L * 1024 * 1024;
                var available = drive.AvailableFreeSpace;
                if (available > sizeBytes + bufferBytes)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return true; // On any error, don't block the user
            }
        }

        /// <summary>
        /// Binds the name as a parameter; true when sqlite_master lists a table with exactly that
        /// name.
        /// </summary>
        private bool TableExists(SqliteConnection connection, string tableName)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=$name";
            cmd.Parameters.AddWithValue("$name", tableName);
            var count = cmd.ExecuteScalar();
            var countLong = (count == null || count is DBNull) ? 0L : Convert.ToInt64(count);
            return countLong > 0;
        }

        private bool ValidateDatabase(string dbPath)
        {
            SqliteConnection? connection = null;
            try
            {
                if (!File.Exists(dbPath))
                    return false;

                var fileInfo = new FileInfo(dbPath);
                if (fileInfo.Length < 50 * 1024)
                    return false;

                connection = new SqliteConnection($"Data Source={dbPath};Mode=ReadOnly");
                connection.Open();

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA integrity_check;";
                    // integrity_check returns a single "ok" row or one row per problem;
                    // ExecuteScalar reads only the first, so any other first value means damage.
                    var integrityResult = cmd.ExecuteScalar() as string;

                    if (!string.Equals(integrityResult, "ok", StringComparison.OrdinalIgnoreCase))
                    {
                        connection.Close();
                        connection.Dispose();
                        return false;
                    }
                }

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table'";
                    var tableCount = cmd.ExecuteScalar();
                    var tableCountLong = (tableCount == null || tableCount is DBNull) ? 0L : Convert.ToInt64(tableCount);

                    if (tableCountLong == 0)
                    {
                        connection.Close();
                        connection.Dispose();
                        return false;
                    }
                }

                // Check for core tables/data; allow valid databases with zero outfits.
                long avatarsCount = 0;
                long outfitsCount = 0;
                if (TableExists(connection, "Avatars"))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT COUNT(*) FROM Avatars";
                        var c = cmd.ExecuteScalar();
                        avatarsCount = (c == null || c is DBNull) ? 0L : Convert.ToInt64(c);
                    }
                }
                if (TableExists(connection, "Outfits"))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT COUNT(*) FROM Outfits";
                        var c = cmd.ExecuteScalar();
                        outfitsCount = (c == null || c is DBNull) ? 0L : Convert.ToInt64(c);
                    }
                }

                connection.Close();
                connection.Dispose();
                // Leaves nothing for the finally block to close a second time.
                connection = null;

                // Database is valid even if it has zero outfits - this is a legitimate user state.
                // Only reject databases with zero avatars AND zero outfits.
                if (avatarsCount == 0 && outfitsCount == 0)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                if (connection != null)
                {
                    try { connection.Close(); } catch { }
                    try { connection.Dispose(); } catch { }
                }
                return false;
            }
            finally
            {
                if (connection != null)
                {
                    try { connection.Close(); } catch { }
                    try { connection.Dispose(); } catch { }
                }
            }
        }
    }

    /// <summary>
    /// One entry of a backup listing; IsValid reflects a real check only when the entry comes from
    /// GetAllBackups.
    /// </summary>
    public class BackupInfo
    {
        public string FilePath { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public DateTime CreatedDate { get; set; }
        public long FileSize { get; set; }
        public BackupType Type { get; set; }
        public bool IsValid { get; set; }
    }
}
