/*
 * Code-behind for the main screen: it creates the MainViewModel and sets it as the DataContext. It
 * passes toast and loading-overlay updates from shared services to the window's thread. It keeps
 * the category filter combo box and SelectedCategoryName in step in both directions.
 * LoadCategoryFilterAsync is called from outside once the window is shown. The click handlers open
 * modal dialogs: two screenshot wizards, which run only when a database service exists and are
 * followed by a data refresh, and a chain of cache-clearing dialogs.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Dialogs;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.ViewModels;
using OutfitManager.Views;

namespace OutfitManager
{
    /// <summary>
    /// The main screen. Its DataContext is the one MainViewModel that dialogs and views reach
    /// through Application.Current.MainWindow.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The first entry in the filter list, standing for a null SelectedCategoryName both when
        /// the user picks it and when the view model is reset.
        /// </summary>
        private const string AllCategories = "All categories";

        /// <summary>
        /// The folder the screenshot wizards watch, the same one the onboarding demo uses.
        /// </summary>
        private static readonly string ScreenshotFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "3DXChat", "Screenshots");

        private readonly MainViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            // The window creates its own view model, and this same instance becomes the
            // DataContext that other code casts back to MainViewModel.
            _viewModel = new MainViewModel();
            DataContext = _viewModel;
            // Clearing the filters or switching mode resets the category filter too.
            _viewModel.PropertyChanged += (s, e) =>
            {
                // Only a reset to null is copied back to the combo box; setting a real category
                // name from code leaves the combo box as it is.
                if (e.PropertyName == nameof(MainViewModel.SelectedCategoryName) && _viewModel.SelectedCategoryName == null)
                {
                    // Setting SelectedItem raises CategoryFilter_SelectionChanged, which maps the
                    // sentinel back to null, so both sides agree.
                    CategoryFilterComboBox.SelectedItem = AllCategories;
                }
            };

            ToastContainer.DataContext = ToastNotificationService.Instance.ActiveToasts;
            // Dispatcher.Invoke runs each overlay update on the window's thread, whatever thread
            // raises the service's event.
            LoadingService.Instance.LoadingStateChanged += (s, isLoading) =>
                Dispatcher.Invoke(() => LoadingOverlay.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed);
            // The message string itself becomes the overlay's DataContext.
            LoadingService.Instance.LoadingMessageChanged += (s, message) =>
                Dispatcher.Invoke(() => LoadingOverlay.DataContext = message);
        }

        /// <summary>
        /// Fills the category filter from the stored categories, keeping the current choice.
        /// </summary>
        public async void LoadCategoryFilterAsync()
        {
            // The sentinel always comes first. Without a database service the list holds only that
            // one entry.
            var names = new List<string> { AllCategories };
            if (_viewModel.DatabaseService != null)
            {
                names.AddRange((await _viewModel.DatabaseService.GetAllCategoriesAsync()).Select(c => c.Name));
            }
            // Saved before ItemsSource is replaced so the choice can be selected again in the new
            // list. A name that is no longer stored, such as a deleted category, falls back to the
            // sentinel.
            var selected = _viewModel.SelectedCategoryName;
            CategoryFilterComboBox.ItemsSource = names;
            CategoryFilterComboBox.SelectedItem = selected != null && names.Contains(selected) ? selected : AllCategories;
        }

        private void CategoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null SelectedItem, as while the list is being swapped, fails the pattern and
            // leaves the view model untouched.
            if (CategoryFilterComboBox.SelectedItem is string name)
            {
                _viewModel.SelectedCategoryName = name == AllCategories ? null : name;
            }
        }

        /// <summary>
        /// An event added from the calendar's day menu is stored as AddEventCommand stores one.
        /// </summary>
        private async void CalendarGrid_EventCreated(object? sender, Event newEvent)
        {
            // Adding the event to AllEvents first lets UpdateCalendar show it at once. The
            // database write and the JSON save follow.
            _viewModel.AllEvents.Add(newEvent);
            _viewModel.UpdateCalendar();
            await _viewModel.SaveEventToDatabaseAsync(newEvent);
            _viewModel.SaveData();
        }

        private void OutfitScreenshotWizard_Click(object sender, RoutedEventArgs e)
        {
            // Both wizards need the database service; without one the click does nothing.
            if (_viewModel.DatabaseService == null) return;
            new OutfitScreenshotWizard(_viewModel.DatabaseService, ScreenshotFolder) { Owner = this }.ShowDialog();
            // The wizard may have written to the database, so the view model reloads once the
            // modal dialog has closed.
            _viewModel.RefreshDataFromDatabase();
        }

        private void RoomScreenshotWizard_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.DatabaseService == null) return;
            new RoomScreenshotWizard(_viewModel.DatabaseService, ScreenshotFolder) { Owner = this }.ShowDialog();
            _viewModel.RefreshDataFromDatabase();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new DialogService(this).ShowAboutDialog();
        }

        /// <summary>
        /// The flow CacheClearDialogType describes: the game running, no cache, confirm, then the
        /// outcome.
        /// </summary>
        private async void ClearCache_Click(object sender, RoutedEventArgs e)
        {
            var cacheService = new CacheClearingService();
            // The running-game warning appears only while the game is running, and any result
            // other than Yes ends the flow there.
            if (cacheService.Is3DXChatRunning() && ShowCacheDialog(cacheService, CacheClearDialogType.ChatRunning) != CacheClearResult.Yes)
            {
                return;
            }
            // With no cache file, an information dialog is shown, its result is ignored, and the
            // flow stops.
            if (!cacheService.CacheExists())
            {
                ShowCacheDialog(cacheService, CacheClearDialogType.CacheNotFound);
                return;
            }
            if (ShowCacheDialog(cacheService, CacheClearDialogType.ConfirmClear) == CacheClearResult.Yes)
            {
                // The result of the deletion decides whether the Success or the Failed dialog is
                // shown.
                var cleared = await cacheService.ClearCacheAsync();
                ShowCacheDialog(cacheService, cleared ? CacheClearDialogType.Success : CacheClearDialogType.Failed);
            }
        }

        private CacheClearResult ShowCacheDialog(CacheClearingService cacheService, CacheClearDialogType dialogType)
        {
            // Each step is a modal dialog owned by this window, and its Result is read after
            // ShowDialog returns.
            var dialog = new CacheClearDialog(cacheService, dialogType) { Owner = this };
            dialog.ShowDialog();
            return dialog.Result;
        }
    }
}
