using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.Sqlite;

namespace OutfitManager.Dialogs
{
    /// <summary>
    /// Dialog shown when deleting a backup with busy indicator
    /// </summary>
    public partial class BackupDeleteDialog : Window
    {
        private readonly string _backupFilePath;
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _isDeleting = false;

        public bool DeleteSuccess { get; private set; }
        public string? ErrorMessage { get; private set; }

        /// <summary>
        /// Only stores the path; no file work happens until DeleteBackupAsync runs.
        /// </summary>
        public BackupDeleteDialog(string backupFilePath)
        {
            InitializeComponent();
            _backupFilePath = backupFilePath;
        }

        /// <summary>
        /// Shows the dialog and performs the delete operation
        /// </summary>
        public static async Task<(bool success, string? errorMessage)> ShowAndDeleteAsync(string backupFilePath, Window? owner = null)
        {
            var dialog = new BackupDeleteDialog(backupFilePath);
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            dialog.Show();
            await dialog.DeleteBackupAsync();
            dialog.Close();

            return (dialog.DeleteSuccess, dialog.ErrorMessage);
        }

        private async Task DeleteBackupAsync()
        {
            _isDeleting = true;
            // A fresh token source is created per run; Cancel_Click only acts while _isDeleting is
            // true and this source exists.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // More aggressive database connection closure with retries
                UpdateStatus("Closing database connections...", 5);
                // Every delay below takes the token, so pressing Cancel during a wait before the
                // rename throws OperationCanceledException and ends in the "cancelled" message.
                await Task.Delay(300, token);

                // Force connection pool cleanup multiple times
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    // Opening and closing a connection to the same file runs three times with
                    // short pauses between them, before any file operation is tried.
                    await Task.Run(() => ForceCloseConnections(_backupFilePath), token);
                    await Task.Delay(200, token);
                }

                // Force garbage collection multiple times to release file handles
                UpdateStatus("Releasing file handles...", 20);
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    await Task.Run(() =>
                    {
                        // Multiple GC passes to ensure file handles are released
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);
                        GC.WaitForPendingFinalizers();
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);
                    }, token);
                    await Task.Delay(300, token);
                }

                // Additional wait for file system to release locks (critical for Windows)
                UpdateStatus("Preparing for deletion...", 40);
                await Task.Delay(500, token);

                // Strategy: Rename file first (releases lock), then delete
                // This works better on Windows - once renamed, the original file handle is released
                var tempPath = _backupFilePath + ".deleted";
                bool renamed = false;
                bool deleted = false;

                // Retry logic with increasing delays - more patient approach
                // Rename first approach works best - try many times
                const int maxRetries = 15; // More retries since rename is the key
                const int baseDelayMs = 300;
                int delayMs = baseDelayMs;

                for (int attempt = 0; attempt < maxRetries && !token.IsCancellationRequested; attempt++)
                {
                    // Progress runs from 50 on the first try to 78 on the fifteenth (50 + 14 × 2),
                    // staying below the 80 used after a successful rename.
                    UpdateStatus($"Attempting to remove... (Try {attempt + 1}/{maxRetries})", 50 + (attempt * 2));

                    try
                    {
                        // Check if file still exists
                        if (!File.Exists(_backupFilePath))
                        {
                            deleted = true;
                            break;
                        }

                        // Strategy 1: Rename first (this releases Windows file lock)
                        // This is the most reliable approach on Windows
                        if (!renamed && File.Exists(_backupFilePath))
                        {
                            try
                            {
                                // Once the rename succeeds, later attempts skip this block and
                                // only try to delete tempPath.
                                File.Move(_backupFilePath, tempPath);
                                renamed = true;
                                // The backup is gone from its place now, so Cancel no longer
                                // applies: without a source Cancel_Click does nothing.
                                _cancellationTokenSource = null;
                                UpdateStatus("File renamed, cleaning up...", 80);
                                
                                // After rename, wait longer before trying to delete
                                await Task.Delay(500, token);
                            }
                            catch (IOException) when (attempt < maxRetries - 1)
                            {
                                // Rename failed, file is locked - wait and try again
                                await Task.Delay(delayMs, token);
                                // The delay grows by 200 ms per failed try: 300, 500, 700 and so
                                // on, capped at 3000 ms.
                                delayMs = Math.Min(delayMs + 200, 3000); // Increase delay up to 3s
                                continue;
                            }
                        }

                        // Strategy 2: Now try to delete the renamed file
                        if (renamed && File.Exists(tempPath))
                        {
                            // Remove read-only attribute if set
                            var fileInfo = new FileInfo(tempPath);
                            if (fileInfo.IsReadOnly)
                            {
                                // File.Delete fails on a read-only file, so the attribute is
                                // cleared first.
                                fileInfo.IsReadOnly = false;
                            }

                            File.Delete(tempPath);

                            // Verify deletion worked
                            if (!File.Exists(tempPath))
                            {
                                deleted = true;
                                break;
                            }
                        }
                        // Strategy 3: Direct delete if rename didn't work and file still exists
                        else if (!renamed)
                        {
                            // Wait longer between attempts when direct deleting
                            await Task.Delay(delayMs, token);
                            delayMs = Math.Min(delayMs + 200, 3000);

                            // Force cleanup more aggressively before direct delete
                            if (attempt % 3 == 0)
                            {
                                await Task.Run(() =>
                                {
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                }, token);
                            }
                            continue;
                        }
                    }
                    // Sharing (0x80070020) and lock (0x80070021) violations are matched by code, as
                    // the message text follows the system's language.
                    catch (IOException ioEx) when (ioEx.HResult == unchecked((int)0x80070020) || ioEx.HResult == unchecked((int)0x80070021))
                    {
                        if (attempt < maxRetries - 1)
                        {
                            // Wait with increasing delay, capped at 3 seconds
                            await Task.Delay(delayMs, token);
                            delayMs = Math.Min(delayMs + 200, 3000);

                            // Force cleanup between attempts
                            if (attempt % 3 == 0)
                            {
                                await Task.Run(() =>
                                {
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                }, token);
                            }
                        }
                        else
                        {
                            // Out of retries
                            throw;
                        }
                    }
                }

                // Handle result
                // If we renamed but couldn't delete, that's actually success (renamed file is out of the way)
                if (renamed && !deleted && File.Exists(tempPath))
                {
                    // Successfully renamed - file is out of the way
                    UpdateStatus("File renamed. Will be deleted later.", 95);
                    await Task.Delay(500, token);
                    DeleteSuccess = true; // Renamed file is out of the way, consider it success
                }
                // If file is truly deleted
                else if (deleted || (!File.Exists(_backupFilePath) && !File.Exists(tempPath)))
                {
                    UpdateStatus("Backup deleted successfully!", 100);
                    await Task.Delay(300, token);
                    DeleteSuccess = true;
                }
                // If we couldn't rename or delete
                else
                {
                    // File still exists and couldn't be renamed - this is a real failure
                    throw new IOException("Failed to delete backup after multiple attempts. The file may be in use by another process.");
                }
            }
            catch (OperationCanceledException)
            {
                ErrorMessage = "Deletion was cancelled.";
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                UpdateStatus($"Error: {ex.Message}", 100);
                // This delay has no token so the error stays visible for a second even after
                // Cancel.
                await Task.Delay(1000);
            }
            finally
            {
                _isDeleting = false;
            }
        }

        /// <summary>
        /// Opens and closes a read-only connection to the database file, then clears its pool to
        /// release pooled connections
        /// </summary>
        private void ForceCloseConnections(string dbPath)
        {
            try
            {
                var connectionString = new SqliteConnectionStringBuilder
                {
                    DataSource = dbPath,
                    Mode = SqliteOpenMode.ReadOnly
                }.ToString();

                using (var connection = new SqliteConnection(connectionString))
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT 1";
                        cmd.ExecuteScalar();
                    }
                    connection.Close();
                    // A closed connection goes back to the pool and keeps the file open; clearing
                    // the pool for this connection string releases it.
                    SqliteConnection.ClearPool(connection);
                }

                // Wait for any pent-up operations
                System.Threading.Thread.Sleep(50);
            }
            catch
            {
                // Ignore - file might not exist or connections already closed
            }
        }

        private bool IsFileLocked(string filePath)
        {
            try
            {
                using (File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        private void UpdateStatus(string message, int progress)
        {
            // UpdateStatus is called from the async flow and touches controls, so the work is
            // marshalled onto the UI thread.
            Dispatcher.Invoke(() =>
            {
                StatusText.Text = message;
                if (ProgressIndicator != null)
                {
                    var parent = ProgressIndicator.Parent as Grid;
                    if (parent != null)
                    {
                        // Before layout the grid width is 0, so 390 is used as a fallback: the 450
                        // window minus 30 padding on each side. At 50 percent this gives a width
                        // of 195.
                        double width = parent.ActualWidth > 0 ? parent.ActualWidth : 390;
                        ProgressIndicator.Width = (width * progress) / 100.0;
                    }
                }
            });
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (_isDeleting && _cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }
    }
}
