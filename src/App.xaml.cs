using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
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
        // WPF clears MainWindow when the main window closes, before OnExit runs.
        private MainViewModel? _mainViewModel;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            CrashManager.Instance.Initialize();

            OnboardingWindow? onboarding = null;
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
            var useDatabase = true;
            if (!databaseManager.IsDatabaseInitialized() && databaseManager.HasJsonData())
            {
                // After Cancel no empty database takes the JSON data's place, so the question
                // comes again at the next start.
                useDatabase = new DatabaseMigrationDialog().ShowDialog() == true;
            }
            if (useDatabase)
            {
                await databaseManager.InitializeDatabaseAsync();
            }

            if (onboarding != null && useDatabase)
            {
                await ApplyOnboardingAsync(onboarding, databaseManager.GetDatabaseService());
            }

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();

            var viewModel = _mainViewModel = (MainViewModel)mainWindow.DataContext;
            // One SoundManager over the program's own settings, so the settings page's switch and
            // volume apply to it.
            var soundManager = new SoundManager();
            soundManager.UpdateSettings(viewModel.Settings);
            EventManager.RegisterClassHandler(typeof(Button), ButtonBase.ClickEvent, new RoutedEventHandler((_, _) => soundManager.PlayClickSound()));
            EventManager.RegisterClassHandler(typeof(Button), UIElement.MouseEnterEvent, new MouseEventHandler((_, _) => soundManager.PlayHoverSound()));
            await viewModel.ShowMigrationDialogIfNeeded();
            mainWindow.LoadCategoryFilterAsync();
            new NotificationScheduler(new NotificationService(), viewModel.SettingsService).Start();
        }

        /// <summary>
        /// The onboarding's avatar becomes the first stored avatar and its folders the default ones.
        /// </summary>
        private static async Task ApplyOnboardingAsync(OnboardingWindow onboarding, DatabaseService databaseService)
        {
            // After a migration settings.json is set aside, so the stored settings come first.
            var settingsService = new SettingsService();
            var settings = await databaseService.GetSettingsAsync() ?? settingsService.LoadSettings();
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
            if (_mainViewModel is MainViewModel viewModel && viewModel.Settings.AutoBackupEnabled)
            {
                // Off the UI thread, which is shutting down, and waited for so the backup completes.
                var backupService = new BackupService(viewModel.Settings);
                Task.Run(() => backupService.CreateAutoBackupAsync()).GetAwaiter().GetResult();
            }
            base.OnExit(e);
        }
    }
}
