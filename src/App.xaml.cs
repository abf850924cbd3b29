using System.IO;
using System.Windows;
using OutfitManager.Dialogs;
using OutfitManager.Services;
using OutfitManager.ViewModels;
using OutfitManager.Windows;

namespace OutfitManager
{
    /// <summary>
    /// Start of the program: crash handlers, first-start onboarding, JSON migration, the database,
    /// then the main window and the event reminders. ShutdownMode stays explicit until the main
    /// window is up, so closing a startup dialog does not end the program.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CrashManager.Instance.Initialize();

            var onboarding = default(OnboardingWindow);
            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "3DXOutfitManager");
            if (!File.Exists(Path.Combine(appFolder, ".onboarding_completed")))
            {
                onboarding = new OnboardingWindow();
                if (onboarding.ShowDialog() != true)
                {
                    onboarding = null;
                }
            }

            var databaseManager = new DatabaseManager();
            if (!databaseManager.IsDatabaseInitialized() && databaseManager.HasJsonData())
            {
                new DatabaseMigrationDialog().ShowDialog();
            }
            await databaseManager.InitializeDatabaseAsync();

            if (onboarding != null)
            {
                await ApplyOnboardingAsync(onboarding, databaseManager.GetDatabaseService());
            }

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();

            var viewModel = (MainViewModel)mainWindow.DataContext;
            await viewModel.ShowMigrationDialogIfNeeded();
            mainWindow.LoadCategoryFilterAsync();
            new NotificationScheduler(new NotificationService(), viewModel.SettingsService).Start();
        }

        /// <summary>
        /// The onboarding's avatar becomes the first stored avatar and its folders the default ones.
        /// </summary>
        private static async Task ApplyOnboardingAsync(OnboardingWindow onboarding, DatabaseService databaseService)
        {
            var settingsService = new SettingsService();
            var settings = settingsService.LoadSettings();
            settings.DefaultAvatarFolder = onboarding.OutfitFolder;
            settings.DefaultRoomFolder = onboarding.RoomFolder;
            settingsService.SaveSettings(settings);
            await databaseService.UpdateSettingsAsync(settings);

            if (onboarding.CreatedAvatar != null)
            {
                onboarding.CreatedAvatar.OutfitFolderPath = onboarding.OutfitFolder;
                await databaseService.AddAvatarAsync(onboarding.CreatedAvatar);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (MainWindow?.DataContext is MainViewModel viewModel && viewModel.Settings.AutoBackupEnabled)
            {
                // Off the UI thread, which is shutting down, and waited for so the backup completes.
                var backupService = new BackupService(viewModel.Settings);
                Task.Run(() => backupService.CreateAutoBackupAsync()).GetAwaiter().GetResult();
            }
            base.OnExit(e);
        }
    }
}
