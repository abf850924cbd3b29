/*
 * Moves the app's stored data from JSON files into a SQLite database under the user's roaming
 * application data folder. The start button runs three steps in order: back up the JSON files,
 * migrate, then clear them. A failed backup stops before anything is migrated. On success the same
 * button is rewired to close with a true dialog result, so the caller can tell a finished
 * migration apart from Cancel, which returns false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.Dialogs
{
    public partial class DatabaseMigrationDialog : Window
    {
        private readonly DatabaseMigrationService _migrationService;
        private readonly string _databasePath;

        public DatabaseMigrationDialog()
        {
            InitializeComponent();
            // Each dialog creates its own service instance rather than receiving one.
            _migrationService = new DatabaseMigrationService();
            // A fixed path, shown to the user and handed to the migration. Only the database file
            // is passed, with no JSON location.
            _databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                "3DXOutfitManager", "Data", "outfitmanager.db");
            DatabasePathText.Text = _databasePath;
        }

        private async void StartMigration_Click(object sender, RoutedEventArgs e)
        {
            StartButton.IsEnabled = false;
            ProgressBar.Visibility = Visibility.Visible;
            StatusText.Text = "Starting migration...";

            try
            {
                // Step 1: Backup JSON files
                StatusText.Text = "Creating backup of JSON files...";
                // Runs synchronously on the UI thread, so the status text set just above may not
                // repaint until the await below.
                var backupSuccess = _migrationService.BackupJsonFiles();
                
                if (!backupSuccess)
                {
                    StatusText.Text = "Backup failed! Migration cancelled.";
                    StartButton.IsEnabled = true;
                    ProgressBar.Visibility = Visibility.Collapsed;
                    return;
                }

                // Step 2: Migrate data to SQLite
                StatusText.Text = "Migrating data to SQLite...";
                // The only await in the handler, so the window stays responsive during this step
                // alone.
                var migrationSuccess = await _migrationService.MigrateFromJsonToSqliteAsync(_databasePath);
                
                if (migrationSuccess)
                {
                    // Step 3: Clear JSON files
                    StatusText.Text = "Clearing JSON files...";
                    // False means the files could not be cleared.
                    var cleared = _migrationService.ClearJsonFilesAfterMigration();
                    
                    StatusText.Text = "✅ Migration completed successfully! Click 'Continue' to proceed.";
                    StatusText.Foreground = System.Windows.Media.Brushes.LightGreen;
                    StartButton.Content = "✅ Continue";
                    // After the swap, a second click closes the dialog instead of migrating again.
                    // The finally block re-enables the button so that click is possible.
                    StartButton.Click -= StartMigration_Click;
                    StartButton.Click += Continue_Click;
                    
                    MessageBox.Show("Migration completed successfully!\n\nYour data has been migrated to SQLite database.\n" +
                        (cleared ? "JSON files have been backed up and cleared." : "JSON files have been backed up, but could not be cleared."), 
                        "Migration Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // The button stays wired to StartMigration_Click here, so a retry runs the
                    // backup step again before migrating.
                    StatusText.Text = "Migration failed!";
                    MessageBox.Show("Migration failed!\n\nPlease check the logs for more information.", 
                        "Migration Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                StatusText.Text = $"Migration error: {ex.Message}";
                MessageBox.Show($"Migration error: {ex.Message}", "Migration Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success as well, which is what makes the Continue button clickable.
                StartButton.IsEnabled = true;
                ProgressBar.Visibility = Visibility.Collapsed;
            }
        }


        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
