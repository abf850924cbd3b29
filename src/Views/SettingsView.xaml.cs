/*
 * Builds every page of a settings screen in code at run time. Choosing an item in the section list
 * calls LoadSection, which empties ContentPanel and runs one Load…Section method that creates
 * cards, toggles, buttons and dialogs and adds them. Most controls write straight into
 * ViewModel.Settings and then call SaveSettings, so each change is stored as soon as it is made.
 * Category, backup and database actions instead go through DatabaseService, BackupService or
 * direct copies of the SQLite file in the app's folder under ApplicationData. Between pages the
 * view keeps the bound view model, a lazily built BackupService, the two backup list boxes the
 * list loader fills, and the theme marked current on the Appearance page. Pages that need Settings
 * show fewer cards when ViewModel or its Settings is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.ViewModels;
using Microsoft.Win32;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace OutfitManager.Views
{
    /// <summary>
    /// Settings view for application configuration
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Taken from DataContext on Loaded when that is a MainViewModel; the public setter also
        /// lets a caller assign it. Every page reads it with null checks, so a null value leaves
        /// out the cards that edit settings instead of throwing.
        /// </summary>
        public MainViewModel? ViewModel { get; set; }
        /// <summary>
        /// Created from the current Settings on first use, by LoadBackupSection or LoadBackupList,
        /// and reused after that; BrowseBackupLocation_Click replaces it once the backup folder
        /// changes. Restore, delete and the manual backup action return early while it is null.
        /// </summary>
        private BackupService? _backupService;
        /// <summary>
        /// Given a new ListBox each time the Backup page is built, and LoadBackupList fills
        /// whichever instance the field holds when its dispatcher callback runs. A list that
        /// finishes loading after the page was rebuilt therefore goes into the newest boxes. Before
        /// the first build the field is null at run time despite the null! initializer, which is
        /// why LoadBackupList checks it.
        /// </summary>
        private ListBox _autoBackupsListBox = null!;
        /// <summary>
        /// Same life cycle as the auto list box; it receives the manual backups, newest first, with
        /// no limit on their number.
        /// </summary>
        private ListBox _manualBackupsListBox = null!;
        /// <summary>
        /// Gender whose theme card is marked current. It stays null until the Appearance page first
        /// loads, is then set once from the selected avatar or to Female, and keeps that value on
        /// later visits to the page for as long as this view instance lives.
        /// </summary>
        private Gender? _selectedTheme;
        
        public SettingsView()
        {
            // Must run before the next lines, because it creates SettingsSections and ContentPanel
            // from the XAML, and the constructor and every section loader use them.
            InitializeComponent();
            // The constructor builds no content; the first page is built on Loaded, when
            // DataContext can be read.
            Loaded += SettingsView_Loaded;
            // Picking an item in the section list rebuilds the content area from that item's Tag.
            SettingsSections.SelectionChanged += SettingsSections_SelectionChanged;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control leaves the visual tree
        /// and is added again; each time the view model is read again and the General page is
        /// rebuilt.
        /// </summary>
        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Get ViewModel from DataContext
            if (DataContext is MainViewModel vm)
            {
                // If DataContext is not a MainViewModel, the property keeps its earlier value,
                // which may still be null.
                ViewModel = vm;
            }
            
            // Load default section
            LoadSection("General");
        }

        /// <summary>
        /// Runs on every selection change, including a change to no selection, where the pattern
        /// test fails and the current page stays on screen.
        /// </summary>
        private void SettingsSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SettingsSections.SelectedItem is ListBoxItem item)
            {
                // An item without a Tag falls back to "General". The Tag text must match one of
                // the case labels in LoadSection exactly, letter case included.
                var sectionName = item.Tag?.ToString() ?? "General";
                LoadSection(sectionName);
            }
        }

        private void LoadSection(string sectionName)
        {
            // Clearing first makes each loader start from an empty ContentPanel.
            // LoadDatabaseSection relies on this: it adds its panel only while the child count is
            // still zero after its await.
            ContentPanel.Children.Clear();
            
            // The switch compares strings ordinally and case-sensitively, so a name with no
            // matching label, such as "general", leaves ContentPanel empty.
            switch (sectionName)
            {
                case "General":
                    LoadGeneralSection();
                    break;
                case "Appearance":
                    LoadAppearanceSection();
                    break;
                case "Folders":
                    LoadFoldersSection();
                    break;
                case "Categories":
                    LoadCategoriesSection();
                    break;
                case "Backup":
                    LoadBackupSection();
                    break;
                case "Database":
                    // This loader is async void and returns at its first await, so its panel
                    // arrives after LoadSection has already returned, unlike the other pages.
                    LoadDatabaseSection();
                    break;
                case "Audio":
                    LoadAudioSection();
                    break;
                case "Notifications":
                    LoadNotificationsSection();
                    break;
            }
        }

        private void LoadGeneralSection()
        {
            // Each page root is a StackPanel with a bottom margin of 20 that the loader adds to
            // ContentPanel as its last step.
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            // FindResource throws when a key cannot be found, so every brush key used on these
            // pages, such as Accent2Brush, CardBrush or BorderBrush, has to exist in a resource
            // dictionary this control can reach.
            var title = new TextBlock
            {
                Text = "General Settings",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            // Settings content
            if (ViewModel?.Settings != null)
            {
                // Confirm Delete toggle
                var confirmDeleteCard = CreateToggleCard(
                    "Confirm delete operations",
                    "Show a confirmation dialog when deleting outfits, rooms, or events.",
                    ViewModel.Settings.ConfirmDelete,
                    (isChecked) =>
                    {
                        // Each General toggle is saved like the other sections.
                        ViewModel.Settings.ConfirmDelete = isChecked;
                        // Each toggle writes Settings and saves at once, and SaveSettings shows a
                        // toast on every success, so switching three toggles in a row shows three
                        // toasts.
                        SaveSettings();
                    });
                panel.Children.Add(confirmDeleteCard);

                // Confirm Rename toggle
                var confirmRenameCard = CreateToggleCard(
                    "Confirm rename operations",
                    "Show a confirmation dialog when renaming avatar files.",
                    ViewModel.Settings.ConfirmRename,
                    (isChecked) =>
                    {
                        // The value only decides whether rename confirmations are asked for
                        // elsewhere; nothing on this page uses it.
                        ViewModel.Settings.ConfirmRename = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(confirmRenameCard);

                // Use12HourClock toggle
                var use12HourClockCard = CreateToggleCard(
                    "Use 12-hour clock (AM/PM)",
                    "Display times using a 12-hour clock with AM/PM instead of 24-hour format. Note: Takes effect after restart.",
                    ViewModel.Settings.Use12HourClock,
                    (isChecked) =>
                    {
                        // The new value is stored now, but the card text tells the user it applies
                        // after a restart; nothing here reformats times already on screen.
                        ViewModel.Settings.Use12HourClock = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(use12HourClockCard);

                // Show versions in main view toggle
                var showVersionsInMainViewCard = CreateToggleCard(
                    "Show versions in main view",
                    "Display outfit and room versions as separate items in the main grid. When disabled, versions will only appear in the version management dialog.",
                    ViewModel.Settings.ShowVersionsInMainView,
                    (isChecked) =>
                    {
                        // Turning this option on or off refilters outfits and rooms right away in
                        // the main window.
                        ViewModel.Settings.ShowVersionsInMainView = isChecked;
                        // Saving comes before the refresh, so the filters below already run with
                        // the new value in Settings.
                        SaveSettings();
                        
                        // Refresh filters if ViewModel is available
                        if (System.Windows.Application.Current.MainWindow is MainWindow mw)
                        {
                            // The refresh uses the main window's own DataContext, which need not
                            // be the same object as ViewModel, although the setting was written
                            // through ViewModel.
                            var viewModel = mw.DataContext as MainViewModel;
                            if (viewModel != null)
                            {
                                // Both lists are refiltered because the setting affects outfit and
                                // room versions alike; if the main window is not a MainWindow or
                                // has no MainViewModel, only the save happens.
                                viewModel.FilterOutfits();
                                viewModel.FilterRooms();
                            }
                        }
                    });
                panel.Children.Add(showVersionsInMainViewCard);
            }

            // The page is added to ContentPanel even when Settings is missing, in which case it
            // holds only the title.
            ContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Builds a card with the title and a CheckBox on the first row and the wrapped description
        /// across both columns on the second. onChanged receives the new checked state from the
        /// Checked and Unchecked events; it is not called while the card is built.
        /// </summary>
        private Border CreateToggleCard(string title, string description, bool isChecked, Action<bool> onChanged)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            // The star column takes all spare width for the text, which pushes the CheckBox in the
            // Auto column to the right edge.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            Grid.SetRow(titleText, 0);
            Grid.SetColumn(titleText, 0);
            grid.Children.Add(titleText);

            // IsChecked is set in the initializer before the handlers below are attached, so
            // showing the saved value does not call onChanged and does not save.
            var checkBox = new CheckBox
            {
                IsChecked = isChecked,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush
            };
            
            // A missing ToggleSwitchCheckBox key makes FindResource throw; the empty catch keeps
            // the card usable with the default CheckBox look.
            try
            {
                if (FindResource("ToggleSwitchCheckBox") is Style checkBoxStyle)
                {
                    checkBox.Style = checkBoxStyle;
                }
            }
            catch { }
            
            // A two-state CheckBox raises one of these events per click, so each click calls
            // onChanged once with the new state.
            checkBox.Checked += (s, e) => onChanged(true);
            checkBox.Unchecked += (s, e) => onChanged(false);
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 1);
            grid.Children.Add(checkBox);

            // The right margin of 40 keeps the wrapped description short of the card's right edge,
            // below the toggle in the row above.
            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 40, 0)
            };
            Grid.SetRow(descText, 1);
            Grid.SetColumn(descText, 0);
            // Spanning both columns lets the description use the full card width instead of only
            // the star column.
            Grid.SetColumnSpan(descText, 2);
            grid.Children.Add(descText);

            card.Child = grid;
            return card;
        }

        /// <summary>
        /// Shows three theme cards side by side and marks the one whose gender equals
        /// _selectedTheme with a colored border and a "✓ Current" line.
        /// </summary>
        private void LoadAppearanceSection()
        {
            // Initialize selectedTheme from current avatar if not already set
            if (!_selectedTheme.HasValue)
            {
                // The avatar's gender is read only on the first visit; later changes to
                // SelectedAvatar do not move the marker while this view instance lives, because
                // _selectedTheme already has a value.
                if (ViewModel?.SelectedAvatar != null)
                {
                    _selectedTheme = ViewModel.SelectedAvatar.Gender;
                }
                else
                {
                    // With no selected avatar, the Female card is marked current.
                    _selectedTheme = Gender.Female; // Default fallback
                }
            }

            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            // Section title
            var title = new TextBlock
            {
                Text = "Appearance",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            // Theme selection section
            var themeSectionTitle = new TextBlock
            {
                Text = "🎨 Current Theme",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(themeSectionTitle);

            // Theme cards container
            var themeCardsContainer = new Grid();
            // Three equal star columns give each card a third of the width. The margins 0/10, 5/5
            // and 10/0 leave a gap of 15 between each pair of neighbours (10 + 5).
            themeCardsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            themeCardsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            themeCardsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            themeCardsContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Female Theme Card
            var femaleCard = CreateThemeCard("Female", "💜", "#A855F7", Gender.Female);
            femaleCard.Margin = new Thickness(0, 0, 10, 0);
            Grid.SetColumn(femaleCard, 0);
            Grid.SetRow(femaleCard, 0);
            themeCardsContainer.Children.Add(femaleCard);

            // Male Theme Card
            var maleCard = CreateThemeCard("Male", "💙", "#3B82F6", Gender.Male);
            maleCard.Margin = new Thickness(5, 0, 5, 0);
            Grid.SetColumn(maleCard, 1);
            Grid.SetRow(maleCard, 0);
            themeCardsContainer.Children.Add(maleCard);

            // Other Theme Card
            var otherCard = CreateThemeCard("Other", "🖤", "#6B7280", Gender.Other);
            otherCard.Margin = new Thickness(10, 0, 0, 0);
            Grid.SetColumn(otherCard, 2);
            Grid.SetRow(otherCard, 0);
            themeCardsContainer.Children.Add(otherCard);

            // The three cards sit in one Auto row, so the row height follows the tallest card,
            // which is the selected one with its extra marker line.
            panel.Children.Add(themeCardsContainer);

            // Future settings placeholder
            var placeholder = new TextBlock
            {
                Text = "📝 More appearance settings and theme customization options will be available in future updates.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                FontStyle = System.Windows.FontStyles.Italic,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            panel.Children.Add(placeholder);

            ContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Builds one theme card. The border is 2 units thick and uses the theme's own color when
        /// gender equals _selectedTheme, otherwise the shared BorderBrush. ConvertFromString parses
        /// the hex text and throws on text it cannot parse.
        /// </summary>
        private Border CreateThemeCard(string name, string icon, string colorHex, Gender gender)
        {
            // This is a lifted comparison on Gender?: a null _selectedTheme equals no gender, but
            // LoadAppearanceSection sets it before any card is built.
            var isSelected = _selectedTheme == gender;
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                BorderThickness = new Thickness(2),
                BorderBrush = isSelected 
                    ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex))
                    : FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            // Hover effect
            if (!isSelected)
            {
                // Only unselected cards get hover handlers. MouseLeave puts CardBrush back, so the
                // two handlers must stay paired or a card would keep the hover color.
                card.MouseEnter += (s, e) =>
                {
                    card.Background = FindResource("MediumBrush") as System.Windows.Media.Brush;
                };
                card.MouseLeave += (s, e) =>
                {
                    card.Background = FindResource("CardBrush") as System.Windows.Media.Brush;
                };
            }

            var panel = new StackPanel();

            // Icon
            var iconText = new TextBlock
            {
                Text = icon,
                FontSize = 48,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };
            panel.Children.Add(iconText);

            // Name
            var nameText = new TextBlock
            {
                Text = name,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            panel.Children.Add(nameText);

            // Selected indicator
            if (isSelected)
            {
                // The marker text uses the same parsed color as the selected border, so border and
                // marker match.
                var selectedText = new TextBlock
                {
                    Text = "✓ Current",
                    FontSize = 12,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex)),
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                panel.Children.Add(selectedText);
            }

            card.Child = panel;

            return card;
        }

        /// <summary>
        /// Holds the two folder cards and the two startup-scan toggles. Each folder card stores a
        /// newly chosen path at once and offers a scan of that folder type.
        /// </summary>
        private void LoadFoldersSection()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            // Section title
            var title = new TextBlock
            {
                Text = "Folders & Scanning",
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            if (ViewModel?.Settings != null)
            {
                // Default Avatar Folder
                var avatarFolderCard = CreateFolderCard(
                    "👗 Default Outfit Folder",
                    "Select the default folder where your avatar outfit files (.avatar) are stored.",
                    ViewModel.Settings.DefaultAvatarFolder,
                    (newPath) =>
                    {
                        // Only a path accepted in the browse dialog reaches this callback; the
                        // read-only text box cannot be typed into.
                        ViewModel.Settings.DefaultAvatarFolder = newPath;
                        SaveSettings();
                    },
                    async () =>
                    {
                        // The card awaits this, so its Scan Now button stays disabled until the
                        // scan, including its modal result dialog, has finished.
                        await ScanOutfitFolder();
                    });
                panel.Children.Add(avatarFolderCard);

                // Default Room Folder
                var roomFolderCard = CreateFolderCard(
                    "🏠 Default Room Folder",
                    "Select the default folder where your room files (.world) are stored.",
                    ViewModel.Settings.DefaultRoomFolder,
                    (newPath) =>
                    {
                        ViewModel.Settings.DefaultRoomFolder = newPath;
                        SaveSettings();
                    },
                    async () =>
                    {
                        // ScanRoomFolder runs the whole room scan on the UI thread before it
                        // returns its completed task.
                        await ScanRoomFolder();
                    });
                panel.Children.Add(roomFolderCard);

                // Auto Scan On Startup
                var autoScanCard = CreateToggleCard(
                    "Auto-scan outfits on startup",
                    "Automatically scan folders for new outfits when the app starts.",
                    ViewModel.Settings.AutoScanOnStartup,
                    (isChecked) =>
                    {
                        // This and the next toggle only store flags; the startup scans themselves
                        // are not started from this page.
                        ViewModel.Settings.AutoScanOnStartup = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(autoScanCard);

                // Auto Scan Rooms On Startup
                var autoScanRoomsCard = CreateToggleCard(
                    "Auto-scan rooms on startup",
                    "Automatically scan folders for new rooms when the app starts.",
                    ViewModel.Settings.AutoScanRoomsOnStartup,
                    (isChecked) =>
                    {
                        ViewModel.Settings.AutoScanRoomsOnStartup = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(autoScanRoomsCard);
            }

            ContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Builds a card with title, description, a read-only path box and two buttons.
        /// onPathChanged runs only after a folder is accepted, and the Scan Now button awaits
        /// onScanNow.
        /// </summary>
        private Border CreateFolderCard(string title, string description, string currentPath, Action<string> onPathChanged, Func<Task> onScanNow)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            // Title
            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            // Description
            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            // Path and Buttons
            var grid = new Grid();
            // The star column gives the path box the remaining width; the two Auto columns fit the
            // Browse and Scan Now buttons.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var pathTextBox = new TextBox
            {
                Text = currentPath,
                FontSize = 13,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Background = FindResource("MediumBrush") as System.Windows.Media.Brush,
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                VerticalAlignment = VerticalAlignment.Center,
                IsReadOnly = true
            };
            Grid.SetColumn(pathTextBox, 0);
            grid.Children.Add(pathTextBox);

            // Browse Button
            var browseButton = new Button
            {
                Content = "Browse",
                FontSize = 13,
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(8, 0, 8, 0),
                Background = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            
            browseButton.Click += (s, e) =>
            {
                // This dialog's ShowDialog returns bool?, so only an explicit true counts as
                // acceptance; cancelling or closing leaves both the text and the setting as they
                // were.
                var dialog = new FolderBrowserDialog();
                if (dialog.ShowDialog() == true)
                {
                    var selectedPath = dialog.SelectedPath;
                    // The box is updated here by hand because it is not bound to Settings; it
                    // shows the path the card was built with until a new one is chosen.
                    pathTextBox.Text = selectedPath;
                    onPathChanged(selectedPath);
                }
            };
            Grid.SetColumn(browseButton, 1);
            grid.Children.Add(browseButton);

            // Scan Now Button
            var scanButton = new Button
            {
                Content = "Scan Now",
                FontSize = 13,
                Padding = new Thickness(12, 6, 12, 6),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            
            scanButton.Click += async (s, e) =>
            {
                // Disabling first stops a second click from starting another scan of the same
                // folder while this one runs.
                scanButton.IsEnabled = false;
                scanButton.Content = "Scanning...";
                try
                {
                    await onScanNow();
                }
                finally
                {
                    // The finally block restores the label and enables the button even when
                    // onScanNow throws.
                    scanButton.IsEnabled = true;
                    scanButton.Content = "Scan Now";
                }
            };
            Grid.SetColumn(scanButton, 2);
            grid.Children.Add(scanButton);

            panel.Children.Add(grid);
            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Scans each avatar's outfit folder with FolderScanService, appends new outfits to that
        /// avatar and stores each one through DatabaseService, then refilters outfits, records the
        /// scan time and reports counts in a modal dialog. The default outfit folder must be set
        /// and exist even when every avatar has its own folder path.
        /// </summary>
        private async Task ScanOutfitFolder()
        {
            // Both checks test the default folder setting; it must be chosen and present before
            // any avatar folder is scanned.
            if (ViewModel?.Settings == null || string.IsNullOrEmpty(ViewModel.Settings.DefaultAvatarFolder))
            {
                ToastNotificationService.Instance.ShowWarning("Please select an outfit folder first.", 4000);
                return;
            }

            if (!Directory.Exists(ViewModel.Settings.DefaultAvatarFolder))
            {
                ToastNotificationService.Instance.ShowError("The selected folder does not exist.", 5000);
                return;
            }

            try
            {
                // Without avatars there is nothing to attach outfits to, so the scan stops here
                // with a warning.
                if (ViewModel.Avatars == null || ViewModel.Avatars.Count == 0)
                {
                    ToastNotificationService.Instance.ShowWarning("No avatars found. Please add an avatar first.", 4000);
                    return;
                }

                // Use the existing FolderScanService
                var scanService = new FolderScanService();
                // Totals are summed over all avatars for the final dialog; foldersScanned decides
                // between the two possible messages at the end.
                int totalNewItems = 0;
                int totalModifiedItems = 0;
                int foldersScanned = 0;
                
                // Scan for each avatar's outfits
                foreach (var avatar in ViewModel.Avatars)
                {
                    // Each avatar is scanned against its own outfit folder, and only the first
                    // avatar falls back to the default folder, as in the startup scan, so a file
                    // is added to one avatar. foldersScanned counts avatars with a usable folder.
                    string folderPath = !string.IsNullOrEmpty(avatar.OutfitFolderPath) ? avatar.OutfitFolderPath
                        : avatar == ViewModel.Avatars.First() ? ViewModel.Settings.DefaultAvatarFolder : string.Empty;
                    // With avatars A (no path), B (a path that exists) and C (no path), A is
                    // scanned in the default folder, B in its own folder and C is skipped, so
                    // foldersScanned ends at 2. A set but missing path is skipped the same way.
                    if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
                    {
                        foldersScanned++;
                        // The scan receives a new collection holding the same outfit objects, so
                        // avatar.Outfits itself gains items only in the loop below.
                        var outfitsCollection = new System.Collections.ObjectModel.ObservableCollection<Outfit>();
                        foreach (var outfit in avatar.Outfits)
                        {
                            outfitsCollection.Add(outfit);
                        }
                        
                        // DateTime.MinValue marks a time that was never stored; it is passed as
                        // null rather than as that date.
                        var result = scanService.ScanFolderForAvatarFiles(
                            folderPath, 
                            outfitsCollection,
                            ViewModel.Settings.LastScanTime != DateTime.MinValue ? ViewModel.Settings.LastScanTime : (DateTime?)null);
                        
                        // Counts are taken only when the result reports changes, so a result whose
                        // HasChanges is false adds nothing to either total.
                        if (result.HasChanges)
                        {
                            foreach (var newOutfit in result.NewOutfits)
                            {
                                // The outfit goes into the in-memory list first and is then
                                // written with the avatar's Id, so the screen and the database
                                // receive the same object.
                                avatar.Outfits.Add(newOutfit);
                                totalNewItems++;
                                if (ViewModel.DatabaseService != null)
                                {
                                    // If one write throws, the loop stops: the outfits added so
                                    // far, including the one whose write failed, stay in
                                    // avatar.Outfits, and the catch below reports the error. With
                                    // no DatabaseService the outfits are only added in memory.
                                    await ViewModel.DatabaseService.AddOutfitForAvatarAsync(avatar.Id, newOutfit);
                                }
                            }
                            // ModifiedFilesUpdated is summed across avatars; 2 updated files in
                            // one folder and 1 in another give totalModifiedItems 3.
                            totalModifiedItems += result.ModifiedFilesUpdated;
                        }
                    }
                }
                
                // Update last scan time if any changes occurred
                if (totalNewItems > 0 || totalModifiedItems > 0)
                {
                    // LastScanTime moves forward only when something changed, so a scan that finds
                    // nothing keeps the older time for the next comparison. The filter refresh
                    // comes first so the lists show the new outfits.
                    ViewModel.FilterOutfits();
                    ViewModel.Settings.LastScanTime = DateTime.Now;
                    SaveSettings();
                    ShowScanDialog("Scan Completed", $"Successfully scanned outfit folders.", ScanDialogType.Success, foldersScanned, totalNewItems, totalModifiedItems);
                }
                else if (foldersScanned > 0)
                {
                    // When no avatar had a usable folder, foldersScanned is 0, neither dialog
                    // appears and the method ends without a message.
                    ShowScanDialog("Scan Completed", $"No new or updated outfits found.", ScanDialogType.Success, foldersScanned, 0, 0);
                }
                
            }
            catch (Exception ex)
            {
                // Errors are logged without the crash dialog and shown to the user as a toast.
                Services.CrashManager.Instance.LogCrash(ex, "Scan Outfit Folder Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Error scanning folder: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Checks the default room folder, then runs PerformManualRoomScan. The method is not
        /// async, so all of the work, including the result dialog, is done before the completed
        /// task is returned.
        /// </summary>
        private Task ScanRoomFolder()
        {
            if (ViewModel?.Settings == null || string.IsNullOrEmpty(ViewModel.Settings.DefaultRoomFolder))
            {
                ToastNotificationService.Instance.ShowWarning("Please select a room folder first.", 4000);
                return Task.CompletedTask;
            }

            if (!Directory.Exists(ViewModel.Settings.DefaultRoomFolder))
            {
                ToastNotificationService.Instance.ShowError("The selected folder does not exist.", 5000);
                return Task.CompletedTask;
            }

            try
            {
                // Perform the actual room scan
                PerformManualRoomScan();
            }
            catch (Exception ex)
            {
                // PerformManualRoomScan has its own catch, so this handler only sees errors raised
                // outside that inner try block.
                Services.CrashManager.Instance.LogCrash(ex, "Scan Room Folder Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Error scanning room folder: {ex.Message}", 5000);
            }
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Finds every .world file below the default room folder, subfolders included, and adds a
        /// Room for each path not already present in Rooms, comparing paths without regard to
        /// letter case.
        /// </summary>
        private void PerformManualRoomScan()
        {
            if (ViewModel == null || ViewModel.Settings == null)
            {
                // Unlike ScanRoomFolder, a missing view model here ends the scan without any
                // message.
                return;
            }

            // GetFiles with AllDirectories walks every subfolder, and a folder it cannot read
            // makes it throw; the catch below then reports the error and no room is added, since
            // the add loop never starts.
            try
            {
                // Get all .world files in the default room folder
                string[] worldFiles = Directory.GetFiles(ViewModel.Settings.DefaultRoomFolder, "*.world", SearchOption.AllDirectories);
                
                // Get existing room paths for quick lookup
                var existingPaths = ViewModel.Rooms?.Select(r => r.WorldFilePath?.ToLowerInvariant()).Where(p => p != null).Cast<string>().ToHashSet() ?? new HashSet<string>();
                
                int newItems = 0;
                // Paths are compared in lower-invariant form, so Rooms\Loft.world and
                // rooms\LOFT.WORLD count as the same room. The lookup set is built once before the
                // loop, and rooms with a null WorldFilePath are left out of it.
                foreach (string worldFile in worldFiles)
                {
                    // Check if this room is already in the collection
                    if (!existingPaths.Contains(worldFile.ToLowerInvariant()))
                    {
                        // Add as new room
                        var room = new OutfitManager.Models.Room
                        {
                            Name = Path.GetFileNameWithoutExtension(worldFile),
                            Category = RoomCategory.Home,
                            WorldFilePath = worldFile,
                            DateAdded = DateTime.Now,
                        };
                        
                        // The room's name is the file name without extension, so Loft.world
                        // becomes "Loft"; each new room starts in the Home category, stamped with
                        // the local time.
                        ViewModel.Rooms?.Add(room);
                        newItems++;
                    }
                }
                
                if (newItems > 0)
                {
                    // The new rooms are stored and shown in the room list.
                    ViewModel.SaveData();
                    ViewModel.FilterRooms();
                    // The folder count is fixed at 1 because only the default room folder is
                    // scanned.
                    ShowScanDialog("Scan Completed", "Successfully scanned room folder.", ScanDialogType.Success, 1, newItems, 0);
                }
                else
                {
                    // A scan that adds nothing saves nothing and still reports its result in the
                    // dialog.
                    ShowScanDialog("Scan Completed", "No new rooms found.", ScanDialogType.Success, 1, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Perform Manual Room Scan Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Error scanning room folder: {ex.Message}", 5000);
            }
        }
        
        /// <summary>
        /// Chooses which result method ShowScanDialog calls on the dialog; each call in this view
        /// passes Success.
        /// </summary>
        private enum ScanDialogType
        {
            Success,
            Warning,
            Error
        }
        
        /// <summary>
        /// Opens a modal scan result dialog, so the calling scan does not return until the user
        /// closes it. For Warning and Error only the title and message reach the dialog and the
        /// counts are dropped.
        /// </summary>
        private void ShowScanDialog(string title, string message, ScanDialogType type, int foldersScanned = 0, int newItems = 0, int modifiedItems = 0)
        {
            var dialog = new Dialogs.ScanResultDialog();
            
            // Set owner if possible
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow != null)
            {
                // Setting Owner ties the dialog to the main window; without a main window it opens
                // unowned.
                dialog.Owner = mainWindow;
            }
            
            switch (type)
            {
                case ScanDialogType.Success:
                    dialog.SetSuccessResult(title, message, foldersScanned, newItems, modifiedItems);
                    break;
                case ScanDialogType.Warning:
                    dialog.SetWarningResult(title, message);
                    break;
                case ScanDialogType.Error:
                    dialog.SetErrorResult(title, message);
                    break;
            }
            
            dialog.ShowDialog();
        }

        /// <summary>
        /// Saves through the view model and confirms with a short toast. A failure is logged and
        /// reported by toast and not rethrown, so the toggle or callback that called this keeps
        /// running.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // With no view model or settings the call does nothing, not even the toast.
                if (ViewModel?.Settings != null)
                {
                    // Stored in settings.json and the database, where the next start reads them.
                    ViewModel.SaveSettings();
                    ToastNotificationService.Instance.ShowSuccess("Settings saved!", 3000);
                }
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Save Settings Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError("Failed to save settings", 5000);
            }
        }

        /// <summary>
        /// Builds the category page: an add button, a scroll area limited to a height of 500, and a
        /// list of cards that is filled asynchronously.
        /// </summary>
        private void LoadCategoriesSection()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            var title = new TextBlock
            {
                Text = "Category Management",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            var description = new TextBlock
            {
                Text = "Manage your outfit categories. Customize names, colors, icons, and reorder them to fit your workflow.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 20),
                LineHeight = 20
            };
            panel.Children.Add(description);

            var addButton = new Button
            {
                Content = "+ Add Category",
                FontSize = 14,
                Padding = new Thickness(20, 10, 20, 10),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 20)
            };
            
            addButton.Click += async (s, e) =>
            {
                // AddCategory catches database errors inside EditCategory, so a failed add is
                // reported there instead of escaping this async void handler.
                await AddCategory();
            };
            panel.Children.Add(addButton);

            // Horizontal scrolling is disabled so the cards take the viewer's width; MaxHeight 500
            // makes a long list scroll inside the page.
            var scrollViewer = new ScrollViewer
            {
                MaxHeight = 500,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };

            var categoriesPanel = new StackPanel();
            scrollViewer.Content = categoriesPanel;
            panel.Children.Add(scrollViewer);

            // Not awaited: the method is async void, so the page is added to ContentPanel at once
            // and the cards appear inside the scroll area when the query returns.
            LoadCategoriesAsync(categoriesPanel);

            ContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Clears the container before querying, so each reload starts from an empty list. A new
        /// DatabaseService is created for every load.
        /// </summary>
        private async void LoadCategoriesAsync(StackPanel container)
        {
            container.Children.Clear();
            
            try
            {
                var databaseService = new Services.DatabaseService();
                var categories = await databaseService.GetAllCategoriesAsync();
                
                // A null result and an empty list both show the same hint text instead of cards.
                if (categories == null || categories.Count == 0)
                {
                    var noCategoriesText = new TextBlock
                    {
                        Text = "No categories found. Default categories should be automatically created.",
                        FontSize = 13,
                        Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                        FontStyle = System.Windows.FontStyles.Italic,
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    container.Children.Add(noCategoriesText);
                    return;
                }
                
                // The order is SortOrder then Name; a category added with SortOrder 999 lands
                // after those with lower numbers, and two at 999 are ordered by name.
                foreach (var category in categories.OrderBy(c => c.SortOrder).ThenBy(c => c.Name))
                {
                    var categoryCard = CreateCategoryCard(category, container);
                    container.Children.Add(categoryCard);
                }
            }
            catch (Exception ex)
            {
                // A category whose Color text ConvertFromString cannot parse throws inside
                // CreateCategoryCard; the loop stops there, the cards already added stay, and this
                // red message appears after them.
                var errorText = new TextBlock
                {
                    Text = $"Error loading categories: {ex.Message}",
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Colors.Red),
                    Margin = new Thickness(0, 10, 0, 0)
                };
                container.Children.Add(errorText);
            }
        }

        /// <summary>
        /// Builds one category row: icon, name with a "Default" label for built-in names, a color
        /// swatch, and for other names Edit and Delete buttons that act on parentContainer after
        /// their change.
        /// </summary>
        private Border CreateCategoryCard(Category category, StackPanel parentContainer)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(15),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            // Check if this is a default category by name (case-insensitive)
            var defaultCategoryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Party", "Casual", "Elegant", "Sport", "Beach", "Fantasy", "Business"
            };
            // The set ignores letter case, so a user category named "party" counts as the built-in
            // Party and gets no Edit or Delete buttons.
            var isDefaultCategory = defaultCategoryNames.Contains(category.Name);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Default categories get four columns; the fifth Auto column exists only to hold the
            // Delete button.
            if (!isDefaultCategory)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            var iconText = new TextBlock
            {
                Text = category.Icon,
                FontSize = 32,
                Margin = new Thickness(0, 0, 15, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(iconText, 0);
            grid.Children.Add(iconText);

            var namePanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            var nameText = new TextBlock
            {
                Text = category.Name,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                VerticalAlignment = VerticalAlignment.Center
            };
            namePanel.Children.Add(nameText);
            
            // Add "Default" label for default categories
            if (isDefaultCategory)
            {
                var defaultLabel = new TextBlock
                {
                    Text = " 📌 Default",
                    FontSize = 11,
                    FontWeight = System.Windows.FontWeights.Medium,
                    Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                    FontStyle = System.Windows.FontStyles.Italic,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 0, 0)
                };
                namePanel.Children.Add(defaultLabel);
            }
            
            Grid.SetColumn(namePanel, 1);
            grid.Children.Add(namePanel);

            // The swatch is filled with the category's stored Color text parsed as a color; the
            // parse throws on text it cannot read.
            var colorBox = new Border
            {
                Width = 30,
                Height = 30,
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(category.Color)),
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };
            Grid.SetColumn(colorBox, 2);
            grid.Children.Add(colorBox);

            if (!isDefaultCategory)
            {
                var editButton = new Button
                {
                    Content = "✏️ Edit",
                    FontSize = 12,
                    Padding = new Thickness(12, 6, 12, 6),
                    Background = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                    Foreground = new SolidColorBrush(Colors.White),
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                
                editButton.Click += async (s, e) =>
                {
                    try
                    {
                        // Always reload category from database to ensure we have fresh data
                        var databaseService = new Services.DatabaseService();
                        Category? categoryFromDb = null;
                        
                        // Try to load by ID first
                        if (category.Id != Guid.Empty)
                        {
                            // The lookups below differ in what they accept: this one needs a
                            // non-empty Id, the next matches on name ignoring case, and the
                            // delayed retry accepts either.
                            categoryFromDb = await databaseService.GetCategoryAsync(category.Id);
                        }
                        
                        // If not found by ID, try to find by name (case-insensitive)
                        if (categoryFromDb == null)
                        {
                            var allCategories = await databaseService.GetAllCategoriesAsync();
                            categoryFromDb = allCategories?.FirstOrDefault(c => 
                                string.Equals(c.Name, category.Name, StringComparison.OrdinalIgnoreCase));
                        }
                        
                        // If still not found, wait a bit and retry (database might still be saving)
                        if (categoryFromDb == null)
                        {
                            // The retry waits once for 100 ms and then queries again; a second
                            // miss ends in the error toast below.
                            await Task.Delay(100);
                            var allCategories = await databaseService.GetAllCategoriesAsync();
                            categoryFromDb = allCategories?.FirstOrDefault(c => 
                                string.Equals(c.Name, category.Name, StringComparison.OrdinalIgnoreCase) ||
                                (c.Id != Guid.Empty && c.Id == category.Id));
                        }
                        
                        // EditCategory is called with isNew false, so it looks the row up again
                        // before saving and then reloads parentContainer.
                        if (categoryFromDb != null)
                        {
                            // Pass the fresh category from database with Id included
                            await EditCategory(categoryFromDb, parentContainer, false);
                        }
                        else
                        {
                            ToastNotificationService.Instance.ShowError(
                                $"Category '{category.Name}' not found in database. Please refresh the categories list.", 
                                5000);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Lookup failures land here, as do errors EditCategory raises outside its
                        // own try block, such as a brush key that FindResource cannot find.
                        CrashManager.Instance.LogCrash(ex, "Load Category Operation", showDialog: false);
                        ToastNotificationService.Instance.ShowError($"Error loading category: {ex.Message}", 5000);
                    }
                };
                Grid.SetColumn(editButton, 3);
                grid.Children.Add(editButton);

                var deleteButton = new Button
                {
                    Content = "🗑️ Delete",
                    FontSize = 12,
                    Padding = new Thickness(12, 6, 12, 6),
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7F1D1D")),
                    Foreground = new SolidColorBrush(Colors.White),
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                
                deleteButton.Click += async (s, e) =>
                {
                    // Delete receives the card's Category as it was loaded, without the reload
                    // that Edit does, and works with its Id.
                    await DeleteCategory(category, parentContainer);
                };
                Grid.SetColumn(deleteButton, 4);
                grid.Children.Add(deleteButton);
            }
            
            card.Child = grid;
            return card;
        }

        private async Task AddCategory()
        {
            // A placeholder name, color, icon and SortOrder 999 are used, so a new category sorts
            // after the ones with lower numbers.
            var newCategory = new Category
            {
                Name = "New Category",
                Color = "#d946ef",
                Icon = "🎉",
                SortOrder = 999
            };

            // No container is passed, so EditCategory has to locate the list panel by itself after
            // saving. If the dialog is cancelled or the name is blank, nothing is stored and this
            // object is dropped.
            await EditCategory(newCategory, null, isNew: true);
        }

        /// <summary>
        /// Shows a modal rename dialog built in code. On Save with a non-blank name it adds the
        /// category when isNew is true, otherwise renames the stored row; it then reloads the list
        /// and refreshes the main window's category filter and the count cache. Only the name can
        /// be changed here.
        /// </summary>
        private async Task EditCategory(Category category, StackPanel? container, bool isNew = false)
        {
            // WPF accepts AllowsTransparency = true only together with WindowStyle.None; the
            // transparent background lets the rounded border below form the visible window.
            var dialog = new Window
            {
                Title = isNew ? "Add Category" : "Edit Category",
                Width = 450,
                Height = 220,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent
            };

            var dialogBorder = new Border
            {
                Background = FindResource("DarkestBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                BorderBrush = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                BorderThickness = new Thickness(2),
                Padding = new Thickness(25)
            };

            // Rows hold the title, the label, the text box and, at index 4, the buttons; index 3
            // gets no child and so takes no height.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleText = new TextBlock
            {
                Text = isNew ? "Add New Category" : "Edit Category",
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 15)
            };
            Grid.SetRow(titleText, 0);
            grid.Children.Add(titleText);

            var nameLabel = new TextBlock
            {
                Text = "Category Name:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 5)
            };
            Grid.SetRow(nameLabel, 1);
            grid.Children.Add(nameLabel);

            var nameTextBox = new TextBox
            {
                Text = category.Name,
                FontSize = 14,
                Padding = new Thickness(8),
                Background = FindResource("MediumBrush") as System.Windows.Media.Brush,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            Grid.SetRow(nameTextBox, 2);
            grid.Children.Add(nameTextBox);

            var buttonPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 5, 0, 0)
            };

            var cancelButton = new Button
            {
                Content = "Cancel",
                Padding = new Thickness(20, 10, 20, 10),
                Margin = new Thickness(0, 0, 10, 0),
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                MinWidth = 100
            };
            cancelButton.Click += (s, e) =>
            {
                // DialogResult false makes ShowDialog below return false, which skips every save
                // step.
                dialog.DialogResult = false;
                dialog.Close();
            };
            buttonPanel.Children.Add(cancelButton);

            // IsDefault makes Enter in the text box act like clicking Save.
            var saveButton = new Button
            {
                Content = "Save",
                Padding = new Thickness(20, 10, 20, 10),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                IsDefault = true,
                MinWidth = 100
            };
            saveButton.Click += (s, e) => 
            { 
                dialog.DialogResult = true; 
                dialog.Close(); 
            };
            buttonPanel.Children.Add(saveButton);
            
            Grid.SetRow(buttonPanel, 4);
            grid.Children.Add(buttonPanel);

            dialogBorder.Child = grid;
            dialog.Content = dialogBorder;

            nameTextBox.Focus();
            // The whole name is selected, so typing replaces the old name once the box has focus.
            nameTextBox.SelectAll();

            // A blank or whitespace-only name is treated like Cancel: nothing is saved and no
            // message appears. The name is trimmed, so "  Gym  " is stored as "Gym".
            if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(nameTextBox.Text))
            {
                var categoryName = nameTextBox.Text.Trim();
                
                try
                {
                    var databaseService = new Services.DatabaseService();
                    
                    if (isNew)
                    {
                        // Only the name is set here; the color, icon and SortOrder 999 from
                        // AddCategory are stored as they are.
                        category.Name = categoryName;
                        await databaseService.AddCategoryAsync(category);
                        ShowCategorySuccessDialog("Category Added", $"Category '{categoryName}' has been successfully added.", isAdd: true);
                        
                        // Refresh category filter and invalidate cache
                        try
                        {
                            if (System.Windows.Application.Current.MainWindow is MainWindow mw)
                            {
                                // The filter reload is called without await, and its errors and
                                // those of the cache reset are swallowed by the empty catch, so a
                                // failed refresh neither undoes nor reports the add.
                                mw.LoadCategoryFilterAsync();
                            }
                            OutfitManager.Converters.CategoryCountConverter.InvalidateCache();
                        }
                        catch { }
                    }
                    else
                    {
                        // For edit, we need to reload the category with fresh data from database
                        Category? categoryToUpdate = null;
                        
                        // First, try to load by ID if available
                        if (category.Id != Guid.Empty)
                        {
                            // With an Id, the stored row is read by Id alone; the name fallback
                            // below runs only when the Id is empty.
                            categoryToUpdate = await databaseService.GetCategoryAsync(category.Id);
                        }
                        else
                        {
                            // Without an ID, try to find it by name
                            var allCategories = await databaseService.GetAllCategoriesAsync();
                            categoryToUpdate = allCategories?.FirstOrDefault(c => 
                                string.Equals(c.Name, category.Name, StringComparison.OrdinalIgnoreCase));
                            
                            // If still not found, it might be a default category that should exist but doesn't
                            // Try to get it from the OutfitCategory enum if applicable
                            if (categoryToUpdate == null)
                            {
                                // Check if it's a known default category
                                var outfitCategoryNames = Enum.GetNames(typeof(OutfitCategory));
                                // Only names that match an OutfitCategory enum member, ignoring
                                // case, get the delayed second lookup; any other name that is not
                                // found goes straight to the error toast.
                                if (outfitCategoryNames.Any(n => string.Equals(n, category.Name, StringComparison.OrdinalIgnoreCase)))
                                {
                                    // This is a default category, ensure it exists
                                    await Task.Delay(100); // Give a moment for any pending operations
                                    var refreshedCategories = await databaseService.GetAllCategoriesAsync();
                                    categoryToUpdate = refreshedCategories?.FirstOrDefault(c => 
                                        string.Equals(c.Name, category.Name, StringComparison.OrdinalIgnoreCase));
                                }
                            }
                        }
                        
                        if (categoryToUpdate == null)
                        {
                            ToastNotificationService.Instance.ShowError($"Category '{category.Name}' not found. It may have been deleted.", 5000);
                            // Returning here also skips the list reload and the filter refresh
                            // below.
                            return;
                        }

                        // Check if the name actually changed
                        if (string.Equals(categoryToUpdate.Name, categoryName, StringComparison.Ordinal))
                        {
                            // The comparison is ordinal, so a change of letter case alone, such as
                            // "gym" to "Gym", is saved as a rename; an identical name shows "No
                            // Changes" and returns before any refresh.
                            ShowCategorySuccessDialog("No Changes", $"Category '{categoryName}' remains unchanged.", isAdd: false);
                            return;
                        }
                        
                        categoryToUpdate.Name = categoryName;
                        // The returned number is used only for the message below; 0 leaves out the
                        // extra sentence about updated outfits.
                        var updatedOutfitsCount = await databaseService.UpdateCategoryAsync(categoryToUpdate);
                        // The outfits already loaded take the new name too, so the next full save
                        // keeps it.
                        foreach (var outfit in ViewModel?.Avatars.SelectMany(a => a.Outfits).Where(o => o.CategoryId == categoryToUpdate.Id) ?? Enumerable.Empty<Outfit>())
                        {
                            // Outfits are matched by CategoryId, so only the name text they carry
                            // changes; the link to the category stays the same.
                            outfit.CategoryName = categoryName;
                        }
                        // Refiltering makes the outfit lists pick up the new names right away;
                        // with no view model the loop above has nothing to visit and this call is
                        // skipped.
                        ViewModel?.FilterOutfits();
                        
                        // Show success message with details about updated outfits
                        var successMessage = $"Category '{categoryName}' has been successfully updated.";
                        if (updatedOutfitsCount > 0)
                        {
                            // An update count of 3 appends "3 outfit(s) have been updated with the
                            // new category name." after a blank line.
                            successMessage += $"\n\n{updatedOutfitsCount} outfit(s) have been updated with the new category name.";
                        }
                        ShowCategorySuccessDialog("Category Updated", successMessage, isAdd: false);
                    }
                    
                    // Always refresh the list after add or edit, even if container is null
                    if (container != null)
                    {
                        // Called without await, so the list clears and refills while this method
                        // goes on to the filter refresh.
                        LoadCategoriesAsync(container);
                    }
                    else
                    {
                        // If container is null, find it in the content panel
                        var categoriesPanel = ContentPanel.Children
                            .OfType<StackPanel>()
                            .FirstOrDefault(sp => sp.Children.OfType<Button>().Any(b => b.Content?.ToString() == "+ Add Category"));
                        
                        // For an add, the list is found by looking for a StackPanel in
                        // ContentPanel that holds a Button whose Content text is exactly "+ Add
                        // Category", then the StackPanel inside its ScrollViewer. Renaming that
                        // button or nesting the list differently would make this search find
                        // nothing and the list would not refresh, with no error shown.
                        if (categoriesPanel != null)
                        {
                            var innerPanel = categoriesPanel.Children
                                .OfType<ScrollViewer>()
                                .FirstOrDefault()?.Content as StackPanel;
                            
                            if (innerPanel != null)
                            {
                                LoadCategoriesAsync(innerPanel);
                            }
                        }
                    }

                    // Refresh category filter and invalidate cache
                    try
                    {
                        // Runs for both add and edit; for an add this is the second filter
                        // refresh, after the one inside the isNew branch.
                        if (System.Windows.Application.Current.MainWindow is MainWindow mw)
                        {
                            mw.LoadCategoryFilterAsync();
                        }
                        OutfitManager.Converters.CategoryCountConverter.InvalidateCache();
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    // Database errors are logged without the crash dialog and shown as a toast;
                    // the dialog has already closed by then.
                    CrashManager.Instance.LogCrash(ex, "Save Category Operation", showDialog: false);
                    ToastNotificationService.Instance.ShowError($"Error saving category: {ex.Message}", 5000);
                }
            }
        }

        /// <summary>
        /// Counts the outfits using the category, shows a confirmation window whose height and text
        /// depend on that count, and on Delete removes the category by Id, reloads the list and
        /// refreshes the main window's filter. Four outfits give a 320-high window warning about 4
        /// outfit(s); none gives 260 and the cannot-be-undone text.
        /// </summary>
        private async Task DeleteCategory(Category category, StackPanel container)
        {
            try
            {
                var databaseService = new Services.DatabaseService();
                // Read before the window is built so the height and message can depend on it; a
                // failing query skips the window and goes straight to the error toast.
                var outfitsWithCategory = await databaseService.GetOutfitsByCategoryAsync(category.Id);

                var deleteDialog = new Window
                {
                    Title = "Delete Category",
                    Width = 500,
                    Height = outfitsWithCategory.Count > 0 ? 320 : 260,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent
                };

                // The red border and Delete button set this window apart from the accent-colored
                // edit and success windows.
                var dialogBorder = new Border
                {
                    Background = FindResource("DarkestBrush") as System.Windows.Media.Brush,
                    CornerRadius = new CornerRadius(12),
                    BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC2626")),
                    BorderThickness = new Thickness(2),
                    Padding = new Thickness(25)
                };

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var warningPanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 15)
                };

                var warningIcon = new TextBlock
                {
                    Text = "⚠️",
                    FontSize = 24,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                warningPanel.Children.Add(warningIcon);

                var warningText = new TextBlock
                {
                    Text = "Delete Category",
                    FontSize = 20,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                    VerticalAlignment = VerticalAlignment.Center
                };
                warningPanel.Children.Add(warningText);
                Grid.SetRow(warningPanel, 0);
                grid.Children.Add(warningPanel);

                string message = $"Are you sure you want to delete the category '{category.Name}'?";
                if (outfitsWithCategory.Count > 0)
                {
                    message = $"⚠️ This category is used by {outfitsWithCategory.Count} outfit(s).\n\n" +
                              $"Deleting '{category.Name}' will remove the category assignment from these outfits.\n\n" +
                              $"Are you sure you want to continue?";
                }
                else
                {
                    message = $"Are you sure you want to delete the category '{category.Name}'?\n\nThis action cannot be undone.";
                }
                
                var messageText = new TextBlock
                {
                    Text = message,
                    FontSize = 14,
                    Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 22,
                    Margin = new Thickness(0, 0, 0, 20)
                };
                Grid.SetRow(messageText, 1);
                grid.Children.Add(messageText);

                var buttonPanel = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                var cancelButton = new Button
                {
                    Content = "Cancel",
                    Padding = new Thickness(20, 10, 20, 10),
                    Margin = new Thickness(0, 0, 10, 0),
                    Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                    Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    MinWidth = 100
                };
                cancelButton.Click += (s, e) =>
                {
                    deleteDialog.DialogResult = false;
                    deleteDialog.Close();
                };
                buttonPanel.Children.Add(cancelButton);

                var deleteButton = new Button
                {
                    Content = "Delete",
                    Padding = new Thickness(20, 10, 20, 10),
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC2626")),
                    Foreground = new SolidColorBrush(Colors.White),
                    BorderThickness = new Thickness(0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    MinWidth = 100
                };
                deleteButton.Click += (s, e) => 
                { 
                    deleteDialog.DialogResult = true; 
                    deleteDialog.Close(); 
                };
                buttonPanel.Children.Add(deleteButton);
                Grid.SetRow(buttonPanel, 3);
                grid.Children.Add(buttonPanel);

                dialogBorder.Child = grid;
                deleteDialog.Content = dialogBorder;

                // Only the Delete button sets DialogResult to true; closing the window any other
                // way returns false or null and deletes nothing.
                if (deleteDialog.ShowDialog() == true)
                {
                    // Whatever happens to outfits that used the category is left to
                    // DeleteCategoryAsync; this method does not change them.
                    await databaseService.DeleteCategoryAsync(category.Id);
                    ShowCategorySuccessDialog("Category Deleted", $"Category '{category.Name}' has been successfully deleted.", isAdd: false);
                    // The success window before this call is modal, so the list reloads only after
                    // the user closes it.
                    LoadCategoriesAsync(container);
                    
                    // Refresh category filter and invalidate cache
                    try
                    {
                        if (System.Windows.Application.Current.MainWindow is MainWindow mw)
                        {
                            mw.LoadCategoryFilterAsync();
                        }
                        OutfitManager.Converters.CategoryCountConverter.InvalidateCache();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                CrashManager.Instance.LogCrash(ex, "Delete Category Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Error deleting category: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Modal message window styled like the edit window; isAdd only switches the icon, and the
        /// OK button, being the default button, also closes it on Enter.
        /// </summary>
        private void ShowCategorySuccessDialog(string title, string message, bool isAdd)
        {
            var successDialog = new Window
            {
                Title = title,
                Width = 450,
                Height = 220,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent
            };

            var dialogBorder = new Border
            {
                Background = FindResource("DarkestBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                BorderBrush = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                BorderThickness = new Thickness(2),
                Padding = new Thickness(25)
            };

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titlePanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 15)
            };

            var icon = new TextBlock
            {
                Text = isAdd ? "✅" : "✓",
                FontSize = 24,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            titlePanel.Children.Add(icon);

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                VerticalAlignment = VerticalAlignment.Center
            };
            titlePanel.Children.Add(titleText);
            Grid.SetRow(titlePanel, 0);
            grid.Children.Add(titlePanel);

            var messageText = new TextBlock
            {
                Text = message,
                FontSize = 14,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 22,
                Margin = new Thickness(0, 0, 0, 20),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Grid.SetRow(messageText, 1);
            grid.Children.Add(messageText);

            var okButton = new Button
            {
                Content = "OK",
                Padding = new Thickness(30, 10, 30, 10),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Center,
                IsDefault = true,
                MinWidth = 100
            };
            okButton.Click += (s, e) => 
            { 
                successDialog.DialogResult = true; 
                successDialog.Close(); 
            };
            Grid.SetRow(okButton, 2);
            grid.Children.Add(okButton);

            dialogBorder.Child = grid;
            successDialog.Content = dialogBorder;

            successDialog.ShowDialog();
        }

        // Backup Settings
        private void LoadBackupSection()
        {
            // Builds the backup page: the automatic-backup card when Settings exists, the manual,
            // export and import action cards, and the card with the two backup lists, which
            // LoadBackupList fills at the end.
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            var title = new TextBlock
            {
                Text = "Backup & Restore",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            var description = new TextBlock
            {
                Text = "Export your SQLite database to a backup file, or restore from a previous backup. The backup includes all avatars, outfits, rooms, events, categories, and settings.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 25),
                LineHeight = 20
            };
            panel.Children.Add(description);

            // Backup Settings (Auto-Backup On/Off and Location)
            if (ViewModel?.Settings != null)
            {
                // The service is created once per view from Settings and reused by later visits to
                // this page and by the list, restore and delete actions.
                if (_backupService == null)
                {
                    _backupService = new BackupService(ViewModel.Settings);
                }

                var settingsCard = new Border
                {
                    Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                    CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(20),
                    Margin = new Thickness(0, 0, 0, 16),
                    BorderThickness = new Thickness(1),
                    BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
                };

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var titleText = new TextBlock
                {
                    Text = "Automatic Backups",
                    FontSize = 16,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                    Margin = new Thickness(0, 0, 0, 8)
                };
                Grid.SetRow(titleText, 0);
                Grid.SetColumn(titleText, 0);
                grid.Children.Add(titleText);

                // This card builds its own CheckBox so it can add the location row; as in
                // CreateToggleCard, IsChecked is set before the handlers are attached, so showing
                // the saved value does not save.
                var checkBox = new CheckBox
                {
                    IsChecked = ViewModel.Settings.AutoBackupEnabled,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center
                };
                
                try
                {
                    if (FindResource("ToggleSwitchCheckBox") is Style checkBoxStyle)
                    {
                        checkBox.Style = checkBoxStyle;
                    }
                }
                catch { }
                // Each change stores the flag and saves at once; the backups themselves are made
                // elsewhere.
                checkBox.Checked += (s, e) => 
                { 
                    ViewModel.Settings.AutoBackupEnabled = true; 
                    SaveSettings(); 
                };
                checkBox.Unchecked += (s, e) => 
                { 
                    ViewModel.Settings.AutoBackupEnabled = false; 
                    SaveSettings(); 
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 1);
                grid.Children.Add(checkBox);

                // The five in this text matches the Take(5) in LoadBackupList, but that call only
                // limits what is shown; how many files are kept is up to the backup code.
                var desc = new TextBlock
                {
                    Text = "Automatically creates a backup when you close the app. Keeps last 5 backups.",
                    FontSize = 13,
                    Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 20,
                    Margin = new Thickness(0, 6, 0, 12)
                };
                Grid.SetRow(desc, 1);
                Grid.SetColumnSpan(desc, 2);
                grid.Children.Add(desc);

                var locPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
                var locLabel = new TextBlock { Text = "Backup Location:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0), Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush };
                // The box shows the location read when the page was built;
                // BrowseBackupLocation_Click writes a newly chosen folder into it directly.
                var pathBox = new TextBox { Text = ViewModel.Settings.BackupLocation, Width = 400, IsReadOnly = true, Margin = new Thickness(0, 0, 10, 0) };
                var browseBtn = new Button { Content = "Browse", Width = 90 };
                // Style lookups are wrapped so a missing ModernButton key leaves the button with
                // its default style.
                try { if (FindResource("ModernButton") is Style modernButtonStyle) { browseBtn.Style = modernButtonStyle; } } catch { }
                browseBtn.Click += (s, e) => BrowseBackupLocation_Click(pathBox);
                locPanel.Children.Add(locLabel);
                locPanel.Children.Add(pathBox);
                locPanel.Children.Add(browseBtn);
                Grid.SetRow(locPanel, 2);
                Grid.SetColumnSpan(locPanel, 2);
                grid.Children.Add(locPanel);

                settingsCard.Child = grid;
                panel.Children.Add(settingsCard);
            }

            // Manual Backup card
            var manualCard = CreateBackupCard(
                title: "🧰 Manual Backup",
                description: "Create a manual backup with an optional custom name. Manual backups are never auto-deleted.",
                buttonText: "Create Backup Now",
                onAction: async () =>
                {
                    // With no service the click does nothing; the service exists only once
                    // Settings has been available.
                    if (_backupService == null) return;
                    // The name is the current local time formatted as
                    // year-month-day_hour-minute-second with dashes inside each part.
                    var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    try
                    {
                        await _backupService.CreateManualBackupAsync(timestamp);
                        // LoadBackupList is async void and not awaited, so the success message can
                        // appear before the list has been refreshed.
                        LoadBackupList();
                        Dialogs.BackupMessageDialog.Show("Success", "Backup created successfully!", Dialogs.BackupMessageDialog.MessageType.Success, owner: System.Windows.Window.GetWindow(this));
                    }
                    catch (Exception ex)
                    {
                        // The full exception text goes to the dialog's detail area while the main
                        // line shows only ex.Message.
                        var detail = ex.ToString();
                        Dialogs.BackupMessageDialog.Show("Error", $"Backup failed: {ex.Message}", Dialogs.BackupMessageDialog.MessageType.Error, detail, System.Windows.Window.GetWindow(this));
                    }
                });
            panel.Children.Add(manualCard);

            // Export card
            var exportCard = CreateBackupCard(
                title: "💾 Export Database",
                description: "Create a backup file of your SQLite database containing all your data (avatars, outfits, rooms, events, categories, settings).",
                buttonText: "Export Backup",
                onAction: async () =>
                {
                    // ExportData and ImportData report their own errors by toast, so the card's
                    // finally block only has to restore the button.
                    await ExportData();
                });
            panel.Children.Add(exportCard);

            // Import card
            var importCard = CreateBackupCard(
                title: "📥 Import Database",
                description: "Restore your database from a previously created backup file. This will completely replace your current database.",
                buttonText: "Import Backup",
                onAction: async () =>
                {
                    await ImportData();
                });
            panel.Children.Add(importCard);

            // Existing Backups list with Auto/Manual separation
            var listCard = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var listPanel = new StackPanel();
            var listTitle = new TextBlock { Text = "Existing Backups", FontSize = 16, FontWeight = System.Windows.FontWeights.Bold, Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush, Margin = new Thickness(0,0,0,10) };
            listPanel.Children.Add(listTitle);

            listPanel.Children.Add(new TextBlock { Text = "Auto Backups (Last 5):", FontWeight = System.Windows.FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 6), Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush });
            // Each page build makes new list boxes and stores them in the fields, so
            // LoadBackupList writes into the boxes now on screen.
            _autoBackupsListBox = new ListBox { Height = 150, Background = FindResource("DarkBrush") as System.Windows.Media.Brush };
            listPanel.Children.Add(_autoBackupsListBox);

            listPanel.Children.Add(new TextBlock { Text = "Manual Backups (User managed):", FontWeight = System.Windows.FontWeights.SemiBold, Margin = new Thickness(0, 12, 0, 6), Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush });
            _manualBackupsListBox = new ListBox { Height = 150, Background = FindResource("DarkBrush") as System.Windows.Media.Brush };
            listPanel.Children.Add(_manualBackupsListBox);

            var refresh = new Button { Content = "Refresh List", Width = 120, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            try { if (FindResource("ModernButton") is Style refreshButtonStyle) { refresh.Style = refreshButtonStyle; } } catch { }
            // The Refresh button runs the same loader as the first fill and rebuilds both lists.
            refresh.Click += (s, e) => LoadBackupList();
            listPanel.Children.Add(refresh);

            listCard.Child = listPanel;
            panel.Children.Add(listCard);

            ContentPanel.Children.Add(panel);

            // Load initial list
            LoadBackupList();
        }

        /// <summary>
        /// Lists backups on a worker thread, splits them by type and fills the two list boxes on
        /// the UI thread. Errors, including one from creating the service, open an error dialog
        /// instead of escaping this async void method.
        /// </summary>
        private async void LoadBackupList()
        {
            try
            {
                if (_backupService == null)
                {
                    // Without Settings no service can be made, so the lists keep whatever they
                    // show.
                    if (ViewModel?.Settings == null) return;
                    _backupService = new BackupService(ViewModel.Settings);
                }

                // GetAllBackupsFast runs off the UI thread so reading backup files does not freeze
                // the window; the ! asserts the field that was set just above.
                var all = await Task.Run(() => _backupService!.GetAllBackupsFast());
                // Auto backups are cut to the five newest: with eight on disk, the rows show only
                // the five with the latest CreatedDate. Manual backups are all listed, newest
                // first.
                var auto = all.Where(i => i.Type == BackupType.Auto).OrderByDescending(i => i.CreatedDate).Take(5).ToList();
                var manual = all.Where(i => i.Type == BackupType.Manual).OrderByDescending(i => i.CreatedDate).ToList();

                // The list boxes are UI elements, so every change to them goes through the
                // dispatcher.
                await Dispatcher.InvokeAsync(() =>
                {
                    if (_autoBackupsListBox != null)
                    {
                        // Clearing also removes an earlier "No … backups yet." placeholder, so
                        // reloads do not stack messages.
                        _autoBackupsListBox.Items.Clear();
                        foreach (var info in auto)
                        {
                            _autoBackupsListBox.Items.Add(CreateBackupRow(info));
                        }
                        // An empty type shows a single TextBlock item instead of rows, so
                        // Items.Count is 1 even when there are no backups of that type.
                        if (auto.Count == 0)
                        {
                            _autoBackupsListBox.Items.Add(new TextBlock { Text = "No auto backups yet.", Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush });
                        }
                    }
                    
                    if (_manualBackupsListBox != null)
                    {
                        _manualBackupsListBox.Items.Clear();
                        foreach (var info in manual)
                        {
                            _manualBackupsListBox.Items.Add(CreateBackupRow(info));
                        }
                        if (manual.Count == 0)
                        {
                            _manualBackupsListBox.Items.Add(new TextBlock { Text = "No manual backups yet.", Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush });
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Dialogs.BackupMessageDialog.Show("Error", $"Failed to load backups: {ex.Message}", Dialogs.BackupMessageDialog.MessageType.Error, ex.ToString(), System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// One row per backup: a validity dot, the file name, creation time and size on the left,
        /// Restore and Delete buttons on the right.
        /// </summary>
        private FrameworkElement CreateBackupRow(BackupInfo info)
        {
            var row = new Grid { Margin = new Thickness(5) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var left = new StackPanel();
            var nameRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var dot = new System.Windows.Shapes.Ellipse { Width = 10, Height = 10, Fill = new SolidColorBrush(info.IsValid ? Colors.LimeGreen : Colors.IndianRed), Margin = new Thickness(0,4,6,0) };
            dot.ToolTip = info.IsValid ? "Valid" : "Invalid backup";
            nameRow.Children.Add(dot);
            nameRow.Children.Add(new TextBlock { Text = info.FileName, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush });
            left.Children.Add(nameRow);
            left.Children.Add(new TextBlock { Text = $"Created: {info.CreatedDate:yyyy-MM-dd HH:mm:ss}", FontSize = 11, Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush });
            // Size is shown in KB with a floor of 1, so a file under 1024 bytes shows as 1 KB.
            left.Children.Add(new TextBlock { Text = $"Size: {Math.Max(1, info.FileSize/1024)} KB", FontSize = 11, Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush });
            Grid.SetColumn(left, 0);
            row.Children.Add(left);

            // Restore is disabled for backups marked invalid; Delete stays available for every
            // row.
            var restoreBtn = new Button { Content = "Restore", Width = 80, Margin = new Thickness(10, 0, 0, 0), IsEnabled = info.IsValid };
            restoreBtn.Padding = new Thickness(12, 6, 12, 6);
            try { if (FindResource("ModernButton") is Style modernButtonStyle) { restoreBtn.Style = modernButtonStyle; } } catch { }
            // Each row's handlers capture that row's FilePath, so a row keeps acting on its own
            // file after the lists are refilled.
            restoreBtn.Click += async (s, e) => await RestoreBackup_Click(info.FilePath);
            Grid.SetColumn(restoreBtn, 1);
            row.Children.Add(restoreBtn);

            var delBtn = new Button { Content = "Delete", Width = 80, Margin = new Thickness(5, 0, 0, 0) };
            delBtn.Padding = new Thickness(12, 6, 12, 6);
            try { if (FindResource("SecondaryButton") is Style secondaryButtonStyle) { delBtn.Style = secondaryButtonStyle; } } catch { }
            delBtn.Click += (s, e) => DeleteBackup_Click(info.FilePath);
            Grid.SetColumn(delBtn, 2);
            row.Children.Add(delBtn);

            return row;
        }

        /// <summary>
        /// Asks for confirmation, restores through BackupService, then starts a new process of the
        /// app and shuts this one down; a failed restore shows an error and the app keeps running.
        /// </summary>
        private async Task RestoreBackup_Click(string backupPath)
        {
            if (_backupService == null) return;

            var result = new Dialogs.ConfirmationDialog(
                "Confirm Restore",
                "Are you sure you want to restore this backup?\n\nThis will replace your current database and require an app restart. A safety backup will be created.",
                "Restore")
            { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();

            // Only true continues; false and null, such as closing the dialog, leave the database
            // as it was.
            if (result != true) return;

            try
            {
                await _backupService.RestoreBackupAsync(backupPath);
                Dialogs.BackupMessageDialog.Show("Restore Complete", "Backup restored successfully! The app will now restart.", Dialogs.BackupMessageDialog.MessageType.Success, owner: System.Windows.Window.GetWindow(this));
                // Restart app
                System.Diagnostics.Process.Start(System.Environment.ProcessPath ?? Application.ResourceAssembly.Location);
                // The new process is started first, from the current executable path or, when that
                // is null, from the resource assembly's location; the running instance exits
                // afterwards.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                var detail = ex.ToString();
                Dialogs.BackupMessageDialog.Show("Error", $"Restore failed: {ex.Message}", Dialogs.BackupMessageDialog.MessageType.Error, detail, System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Asks for confirmation, then renames the file to its own path plus ".deleted" instead of
        /// deleting it. A path that no longer exists is passed over without any message.
        /// </summary>
        private void DeleteBackup_Click(string backupPath)
        {
            if (_backupService == null) return;

            var result = new Dialogs.ConfirmationDialog(
                "Confirm Delete",
                "Are you sure you want to delete this backup?\n\nThe file will be removed on the next app start.",
                "Delete")
            { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();

            if (result != true) return;

            try
            {
                // Check if file exists before trying to delete
                if (System.IO.File.Exists(backupPath))
                {
                    // Instead of trying to delete immediately (which might fail if file is locked),
                    // we'll mark it for deletion by moving to a .deleted extension
                    var markedPath = backupPath + ".deleted";
                    try
                    {
                        // Remove any existing marked file first
                        if (System.IO.File.Exists(markedPath))
                        {
                            // File.Move throws when the target exists, so a leftover b.db.deleted
                            // is removed before b.db is moved onto that name.
                            System.IO.File.Delete(markedPath);
                        }
                        
                        // Move the backup file to mark it for deletion on next app start
                        System.IO.File.Move(backupPath, markedPath);
                        // The list reloads after the move, so it reflects the renamed file.
                        LoadBackupList();
                        Dialogs.BackupMessageDialog.Show("Backup Scheduled for Deletion", 
                            "The backup has been marked for deletion and will be removed the next time you start the app.", 
                            Dialogs.BackupMessageDialog.MessageType.Success, 
                            owner: System.Windows.Window.GetWindow(this));
                    }
                    catch (System.IO.IOException ioEx) when (ioEx.Message.Contains("being used by another process") || ioEx.Message.Contains("locked"))
                    {
                        // Show a more user-friendly error message for file locking issues
                        var detail = ioEx.Message;
                        // Only IOExceptions whose message mentions use by another process or
                        // "locked" reach this warning; the filter reads message text, and other
                        // failures fall to the outer catch.
                        var message = $"The backup file is currently in use and cannot be deleted.\n\nPlease close any applications that might be using this file and try again.";
                        Dialogs.BackupMessageDialog.Show("Cannot Delete Backup", message, Dialogs.BackupMessageDialog.MessageType.Warning, detail, System.Windows.Window.GetWindow(this));
                    }
                }
            }
            catch (Exception ex)
            {
                var detail = ex.ToString();
                var message = $"Failed to delete backup.\n\n{ex.Message}";
                Dialogs.BackupMessageDialog.Show("Error", message, Dialogs.BackupMessageDialog.MessageType.Error, detail, System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Lets the user pick a backup folder. On acceptance it stores and saves the path, builds a
        /// new BackupService from the updated Settings, shows the path and reloads the lists;
        /// Cancel changes nothing.
        /// </summary>
        private void BrowseBackupLocation_Click(System.Windows.Controls.TextBox pathBox)
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFolderDialog
                {
                    Title = "Select Backup Folder"
                };
                
                if (dlg.ShowDialog() == true)
                {
                    if (ViewModel?.Settings != null)
                    {
                        ViewModel.Settings.BackupLocation = dlg.FolderName;
                        SaveSettings();
                        // The service is rebuilt after Settings holds the new path, so the new
                        // service is created from settings that already contain it.
                        _backupService = new BackupService(ViewModel.Settings);
                        pathBox.Text = dlg.FolderName;
                        LoadBackupList();
                    }
                }
            }
            catch (Exception ex)
            {
                var detail = ex.ToString();
                Dialogs.BackupMessageDialog.Show("Error", $"Failed to select folder: {ex.Message}", Dialogs.BackupMessageDialog.MessageType.Error, detail, System.Windows.Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Same layout as the database action cards but with the accent brush. The button is
        /// disabled and reads "Processing..." while onAction runs, and the finally block restores
        /// both even when onAction throws.
        /// </summary>
        private Border CreateBackupCard(string title, string description, string buttonText, Func<Task> onAction)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(descText);

            var actionButton = new Button
            {
                Content = buttonText,
                FontSize = 13,
                Padding = new Thickness(20, 10, 20, 10),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            
            actionButton.Click += async (s, e) =>
            {
                actionButton.IsEnabled = false;
                var originalContent = actionButton.Content;
                actionButton.Content = "Processing...";
                
                try
                {
                    await onAction();
                }
                finally
                {
                    actionButton.IsEnabled = true;
                    actionButton.Content = originalContent;
                }
            };
            panel.Children.Add(actionButton);

            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Asks for a target file, copies the database there through ExportDataToFile and reports
        /// the copy's size in megabytes; Cancel returns without a toast.
        /// </summary>
        private async Task ExportData()
        {
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "SQLite Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    FileName = $"OutfitManager_Backup_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.db",
                    Title = "Export Backup"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    ToastNotificationService.Instance.ShowInfo("Exporting data...", 3000);
                    
                    await ExportDataToFile(saveDialog.FileName);
                    
                    var fileInfo = new FileInfo(saveDialog.FileName);
                    // Bytes are divided by 1024 twice and rounded to two decimals: 1,572,864 bytes
                    // gives 1.5 MB and 5,000,000 bytes gives 4.77 MB.
                    var sizeMB = Math.Round(fileInfo.Length / 1024.0 / 1024.0, 2);
                    
                    ToastNotificationService.Instance.ShowSuccess($"Database exported successfully! ({sizeMB} MB)", 3000);
                }
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Export Data Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Failed to export data: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Copies the live database file to filePath on a worker thread, creating the target folder
        /// when needed and replacing a file already there.
        /// </summary>
        private async Task ExportDataToFile(string filePath)
        {
            // This path sits under the roaming ApplicationData folder. The same path is built in several methods and must stay identical in all of
            // them.
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dataFolder = System.IO.Path.Combine(appDataPath, "3DXOutfitManager", "Data");
            var dbPath = System.IO.Path.Combine(dataFolder, "outfitmanager.db");

            if (!System.IO.File.Exists(dbPath))
            {
                // Thrown when the database file does not exist yet; ExportData turns it into the
                // failure toast.
                throw new InvalidOperationException("Database file not found. Please ensure the application has been run at least once to create the database.");
            }

            // Simply copy the database file as a backup
            BackupService.FlushDatabase();
            // FlushDatabase is called just before the copy, the same order the import, clear and
            // rebuild methods use before they touch the file.
            await Task.Run(() =>
            {
                var directory = System.IO.Path.GetDirectoryName(filePath);
                // A path without a folder part yields an empty directory name, and then no folder
                // is created.
                if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                
                System.IO.File.Copy(dbPath, filePath, overwrite: true);
            });
        }

        /// <summary>
        /// Confirms with a message box, lets the user pick a .db file and replaces the live
        /// database file with it. This method does not reload the data already in memory, which is
        /// why the success toast asks for a restart.
        /// </summary>
        private async Task ImportData()
        {
            try
            {
                // Confirm action
                var confirmResult = MessageBox.Show(
                    "⚠️ Warning: Importing data will replace ALL your current database.\n\n" +
                    "This includes:\n" +
                    "• All avatars\n" +
                    "• All outfits\n" +
                    "• All rooms\n" +
                    "• All events\n" +
                    "• All categories\n" +
                    "• All settings\n\n" +
                    "⚠️ Important: Close any open database connections before importing.\n\n" +
                    "Are you sure you want to continue?",
                    "Confirm Import",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                // Any answer but Yes, including closing the box, cancels before the file dialog
                // opens.
                if (confirmResult != MessageBoxResult.Yes)
                    return;

                var openDialog = new OpenFileDialog
                {
                    Filter = "SQLite Database Files (*.db)|*.db|All Files (*.*)|*.*",
                    Title = "Import Backup"
                };

                if (openDialog.ShowDialog() == true)
                {
                    ToastNotificationService.Instance.ShowInfo("Importing data...", 3000);
                    
                    await ImportDataFromFile(openDialog.FileName);
                    
                    ToastNotificationService.Instance.ShowSuccess($"Database imported successfully! Please restart the application to load the imported data.", 3000);
                }
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Import Data Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Failed to import data: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Replaces the database file with the chosen file, after keeping a timestamped copy of the
        /// current database next to it.
        /// </summary>
        private async Task ImportDataFromFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("Backup file not found.", filePath);
            }

            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dataFolder = System.IO.Path.Combine(appDataPath, "3DXOutfitManager", "Data");
            var dbPath = System.IO.Path.Combine(dataFolder, "outfitmanager.db");

            // Ensure data folder exists
            if (!System.IO.Directory.Exists(dataFolder))
            {
                // Creating the folder lets an import work before the app has ever created its
                // database.
                System.IO.Directory.CreateDirectory(dataFolder);
            }

            // Backup existing database if it exists
            BackupService.FlushDatabase();
            if (System.IO.File.Exists(dbPath))
            {
                // The copy takes the database path with ".backup_" and the local time appended in
                // year-month-day_hour-minute-second form, and it is made only when a database
                // exists.
                var backupPath = $"{dbPath}.backup_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
                await Task.Run(() =>
                {
                    System.IO.File.Copy(dbPath, backupPath, overwrite: true);
                });
            }

            // Replace database file with backup
            await Task.Run(() =>
            {
                // overwrite: true replaces the live file. If the copy throws, the error reaches
                // ImportData's toast, and the copy made above is still on disk.
                System.IO.File.Copy(filePath, dbPath, overwrite: true);
            });
        }

        /// <summary>
        /// This is async void because it is called from LoadSection. The panel is only added after
        /// the category query finishes, so the section appears once the counts are ready, and
        /// only when no other section has been shown meanwhile.
        /// </summary>
        private async void LoadDatabaseSection()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            var title = new TextBlock
            {
                Text = "Database Information",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            // Get database file size
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dataFolder = System.IO.Path.Combine(appDataPath, "3DXOutfitManager", "Data");
            var dbPath = System.IO.Path.Combine(dataFolder, "outfitmanager.db");
            
            // A missing file shows 0 MB instead of making FileInfo.Length throw.
            bool dbExists = System.IO.File.Exists(dbPath);
            // For example, 2,621,440 bytes shows as 2.5 MB.
            double dbSizeMB = dbExists ? Math.Round(new FileInfo(dbPath).Length / 1024.0 / 1024.0, 2) : 0;

            // Calculate statistics
            int outfitCount = 0;
            int roomCount = 0;
            int eventCount = 0;
            int categoryCount = 0;

            // Outfit, room and event counts come from the data held in the view model, not from
            // the file; only the category count below is read from the database.
            if (ViewModel?.Avatars != null)
            {
                foreach (var avatar in ViewModel.Avatars)
                {
                    if (avatar.Outfits != null)
                    {
                        outfitCount += avatar.Outfits.Count;
                    }
                }
            }

            roomCount = ViewModel?.Rooms?.Count ?? 0;
            eventCount = ViewModel?.AllEvents?.Count ?? 0;

            // Get categories count from database
            try
            {
                // Any failure of the category query shows as a count of 0 rather than as an error.
                var databaseService = new Services.DatabaseService();
                var categories = await databaseService.GetAllCategoriesAsync();
                categoryCount = categories?.Count ?? 0;
            }
            catch { categoryCount = 0; }

            // Database Size Card
            var sizeCard = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("Accent1Brush") as System.Windows.Media.Brush
            };

            var sizePanel = new StackPanel();
            var sizeTitle = new TextBlock
            {
                Text = "🗄️ Database Information",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 15)
            };
            sizePanel.Children.Add(sizeTitle);

            var sizeRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 15) };
            var sizeLabel = new TextBlock
            {
                Text = "💾 Database Size:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Width = 150
            };
            var sizeValue = new TextBlock
            {
                Text = $"{dbSizeMB} MB",
                FontSize = 13,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                FontWeight = System.Windows.FontWeights.SemiBold
            };
            sizeRow.Children.Add(sizeLabel);
            sizeRow.Children.Add(sizeValue);
            sizePanel.Children.Add(sizeRow);

            // Statistics section
            var statsSeparator = new System.Windows.Shapes.Rectangle
            {
                Height = 1,
                Fill = FindResource("BorderBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 5, 0, 15)
            };
            sizePanel.Children.Add(statsSeparator);

            var statsTitle = new TextBlock
            {
                Text = "📊 Collection Statistics",
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 10)
            };
            sizePanel.Children.Add(statsTitle);

            // Outfits
            var outfitRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            var outfitLabel = new TextBlock
            {
                Text = "👗 Outfits:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Width = 100
            };
            var outfitValue = new TextBlock
            {
                Text = outfitCount.ToString(),
                FontSize = 13,
                Foreground = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                FontWeight = System.Windows.FontWeights.SemiBold
            };
            outfitRow.Children.Add(outfitLabel);
            outfitRow.Children.Add(outfitValue);
            sizePanel.Children.Add(outfitRow);

            // Rooms
            var roomRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            var roomLabel = new TextBlock
            {
                Text = "🏠 Rooms:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Width = 100
            };
            var roomValue = new TextBlock
            {
                Text = roomCount.ToString(),
                FontSize = 13,
                Foreground = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                FontWeight = System.Windows.FontWeights.SemiBold
            };
            roomRow.Children.Add(roomLabel);
            roomRow.Children.Add(roomValue);
            sizePanel.Children.Add(roomRow);

            // Categories
            var categoryRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            var categoryLabel = new TextBlock
            {
                Text = "🏷️ Categories:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Width = 100
            };
            var categoryValue = new TextBlock
            {
                Text = categoryCount.ToString(),
                FontSize = 13,
                Foreground = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                FontWeight = System.Windows.FontWeights.SemiBold
            };
            categoryRow.Children.Add(categoryLabel);
            categoryRow.Children.Add(categoryValue);
            sizePanel.Children.Add(categoryRow);

            // Events
            var eventRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            var eventLabel = new TextBlock
            {
                Text = "📅 Events:",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                Width = 100
            };
            var eventValue = new TextBlock
            {
                Text = eventCount.ToString(),
                FontSize = 13,
                Foreground = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                FontWeight = System.Windows.FontWeights.SemiBold
            };
            eventRow.Children.Add(eventLabel);
            eventRow.Children.Add(eventValue);
            sizePanel.Children.Add(eventRow);

            sizeCard.Child = sizePanel;
            panel.Children.Add(sizeCard);

            // Database Actions Section
            var actionsTitle = new TextBlock
            {
                Text = "Database Actions",
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 20, 0, 15)
            };
            panel.Children.Add(actionsTitle);

            // Clear Database Card
            var clearCard = CreateDatabaseActionCard(
                "🗑️ Clear Database",
                "Permanently delete all data from the database. This action cannot be undone. All avatars, outfits, rooms, events, and categories will be deleted.",
                "Clear Database",
                Colors.Red,
                async () => await ClearDatabase());
            // Both action buttons run through CreateDatabaseActionCard, so each is disabled while
            // its method runs; the methods report through their own toasts and message boxes.
            panel.Children.Add(clearCard);

            // Rebuild Database Card
            var rebuildCard = CreateDatabaseActionCard(
                "🔨 Rebuild Database",
                "Recreate the database schema. This will delete all data and create a fresh, empty database. Use this if you experience database corruption or errors.",
                "Rebuild Database",
                (Color)ColorConverter.ConvertFromString("#F59E0B"),
                async () => await RebuildDatabase());
            panel.Children.Add(rebuildCard);

            // When this page is loaded twice in quick succession, whichever load finishes first
            // fills the empty panel and the other is dropped.
            if (ContentPanel.Children.Count == 0)
            {
                ContentPanel.Children.Add(panel);
            }
        }

        /// <summary>
        /// Same card layout as CreateBackupCard, but the button color is chosen by the caller.
        /// </summary>
        private Border CreateDatabaseActionCard(string title, string description, string buttonText, Color buttonColor, Func<Task> onAction)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(descText);

            var actionButton = new Button
            {
                Content = buttonText,
                FontSize = 13,
                Padding = new Thickness(20, 10, 20, 10),
                Background = new SolidColorBrush(buttonColor),
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            
            actionButton.Click += async (s, e) =>
            {
                actionButton.IsEnabled = false;
                var originalContent = actionButton.Content;
                actionButton.Content = "Processing...";
                
                try
                {
                    await onAction();
                }
                finally
                {
                    actionButton.IsEnabled = true;
                    actionButton.Content = originalContent;
                }
            };
            panel.Children.Add(actionButton);

            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Deletes the database file after two Yes/No prompts whose default button is No. It does
        /// not create a new file; the toast asks for a restart.
        /// </summary>
        private async Task ClearDatabase()
        {
            try
            {
                // First confirmation
                var firstConfirm = MessageBox.Show(
                    "⚠️ WARNING: This will permanently delete ALL data from the database!\n\n" +
                    "This includes:\n" +
                    "• All avatars\n" +
                    "• All outfits\n" +
                    "• All rooms\n" +
                    "• All events\n" +
                    "• All categories\n" +
                    "• All settings\n\n" +
                    "⚠️ This action CANNOT be undone!\n\n" +
                    "Are you sure you want to continue?",
                    "Confirm Clear Database",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);

                // Closing or answering No at the first prompt returns silently; cancelling at the
                // second shows a toast.
                if (firstConfirm != MessageBoxResult.Yes)
                    return;

                // Second confirmation
                var secondConfirm = MessageBox.Show(
                    "⚠️ FINAL CONFIRMATION REQUIRED ⚠️\n\n" +
                    "You are about to PERMANENTLY DELETE ALL DATA.\n\n" +
                    "This action CANNOT be undone!\n" +
                    "All your data will be lost forever.\n\n" +
                    "Type 'DELETE' in the message box title to confirm.\n\n" +
                    "Do you REALLY want to proceed?",
                    "DELETE",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Error,
                    MessageBoxResult.No);

                if (secondConfirm != MessageBoxResult.Yes)
                {
                    ToastNotificationService.Instance.ShowInfo("Clear database operation cancelled.", 3000);
                    return;
                }

                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var dataFolder = System.IO.Path.Combine(appDataPath, "3DXOutfitManager", "Data");
                var dbPath = System.IO.Path.Combine(dataFolder, "outfitmanager.db");

                if (!System.IO.File.Exists(dbPath))
                {
                    // With no file there is nothing to delete, so the method stops with a warning.
                    ToastNotificationService.Instance.ShowWarning("Database file does not exist.", 4000);
                    return;
                }

                // Try to delete the database file, once the pooled connections have let it go
                ToastNotificationService.Instance.ShowInfo("Clearing database...", 3000);
                BackupService.FlushDatabase();
                
                // The delete runs on a worker thread; a failure is rethrown as
                // InvalidOperationException with the original message appended and shown as a
                // toast by the catch below.
                await Task.Run(() =>
                {
                    try
                    {
                        System.IO.File.Delete(dbPath);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException($"Could not delete database file. Make sure the application is not using it. Error: {ex.Message}");
                    }
                });

                ToastNotificationService.Instance.ShowSuccess("Database cleared successfully! Please restart the application.", 3000);
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Clear Database Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Failed to clear database: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// After two prompts it copies the current file to a timestamped backup, deletes it,
        /// creates a fresh database through EnsureDatabaseCreatedAsync and runs the migration tool
        /// against the same path.
        /// </summary>
        private async Task RebuildDatabase()
        {
            try
            {
                var confirmResult = MessageBox.Show(
                    "⚠️ WARNING: This will delete all data and recreate the database schema!\n\n" +
                    "This will:\n" +
                    "• Delete the current database file\n" +
                    "• Create a fresh, empty database\n" +
                    "• Recreate all tables and schema\n" +
                    "• Restore default categories\n\n" +
                    "⚠️ All your data will be lost!\n\n" +
                    "Are you sure you want to continue?",
                    "Confirm Rebuild Database",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);

                if (confirmResult != MessageBoxResult.Yes)
                    return;

                var finalConfirm = MessageBox.Show(
                    "⚠️ FINAL CONFIRMATION REQUIRED ⚠️\n\n" +
                    "You are about to REBUILD the database.\n\n" +
                    "This will:\n" +
                    "• Delete all existing data\n" +
                    "• Create a fresh database schema\n" +
                    "• A backup will be created automatically\n\n" +
                    "⚠️ Your current data will be lost!\n\n" +
                    "Do you REALLY want to proceed?",
                    "REBUILD",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Error,
                    MessageBoxResult.No);

                if (finalConfirm != MessageBoxResult.Yes)
                {
                    // Cancelling at the final prompt shows a message box, while cancelling at the
                    // first returns silently.
                    MessageBox.Show("Rebuild database operation cancelled.", "Cancelled", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var dataFolder = System.IO.Path.Combine(appDataPath, "3DXOutfitManager", "Data");
                var dbPath = System.IO.Path.Combine(dataFolder, "outfitmanager.db");

                // Backup existing database
                BackupService.FlushDatabase();
                // The copy comes before the delete, so a failed copy throws and ends the method
                // with the old file still in place.
                if (System.IO.File.Exists(dbPath))
                {
                    var backupPath = $"{dbPath}.backup_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
                    await Task.Run(() =>
                    {
                        System.IO.File.Copy(dbPath, backupPath, overwrite: true);
                    });
                }

                // Delete existing database file
                if (System.IO.File.Exists(dbPath))
                {
                    await Task.Run(() =>
                    {
                        System.IO.File.Delete(dbPath);
                    });
                }

                ToastNotificationService.Instance.ShowInfo("Rebuilding database...", 3000);

                // Recreate database
                var databaseService = new Services.DatabaseService();
                // Creation runs before the migration, which uses options pointing at the same
                // dbPath.
                await databaseService.EnsureDatabaseCreatedAsync();

                // Run migrations to ensure schema is up to date
                var options = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<Data.OutfitManagerDbContext>()
                    .UseSqlite($"Data Source={dbPath}")
                    .Options;
                // The options are built from the path composed above, so the migration targets the
                // same file that was copied and deleted.
                Services.DatabaseMigrationTool.RunMigration(options);

                ToastNotificationService.Instance.ShowSuccess("Database rebuilt successfully! A backup was created. Please restart the application.", 3000);
            }
            catch (Exception ex)
            {
                Services.CrashManager.Instance.LogCrash(ex, "Rebuild Database Operation", showDialog: false);
                ToastNotificationService.Instance.ShowError($"Failed to rebuild database: {ex.Message}", 5000);
            }
        }

        /// <summary>
        /// Audio page: two toggles, a volume preset card and a card of test buttons; the toggles
        /// and presets write to Settings and save at once.
        /// </summary>
        private void LoadAudioSection()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            var title = new TextBlock
            {
                Text = "Audio Settings",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            if (ViewModel?.Settings != null)
            {
                // Enable UI Sounds toggle
                var enableUISoundsCard = CreateToggleCard(
                    "Enable UI Sound Effects",
                    "Play sound effects for button clicks, hovers, and other UI interactions.",
                    ViewModel.Settings.EnableUISounds,
                    (isChecked) =>
                    {
                        ViewModel.Settings.EnableUISounds = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(enableUISoundsCard);

                // Volume preset buttons
                var volumeCard = CreateVolumePresetCard(
                    "Sound Volume",
                    "Choose a preset volume level for UI sounds.",
                    ViewModel.Settings.SoundVolume,
                    (newValue) =>
                    {
                        // The value is 0.1, 0.4 or 0.8, coming from the preset buttons.
                        ViewModel.Settings.SoundVolume = newValue;
                        SaveSettings();
                    });
                panel.Children.Add(volumeCard);

                // The same EnableNotificationSounds setting is also switched on the Notifications
                // page; each page is rebuilt when shown, so both read its current value.
                var enableNotificationSoundsCard = CreateToggleCard(
                    "Enable Notification Sounds",
                    "Play sounds when notifications appear (uses Windows system sound).",
                    ViewModel.Settings.EnableNotificationSounds,
                    (isChecked) =>
                    {
                        ViewModel.Settings.EnableNotificationSounds = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(enableNotificationSoundsCard);

                // Test sound buttons
                var testSoundCard = CreateTestSoundCard();
                panel.Children.Add(testSoundCard);
            }

            ContentPanel.Children.Add(panel);
        }

        /// <summary>
        /// Card with a Slider between minValue and maxValue and a percent label. Two ValueChanged
        /// handlers are attached: one calls onValueChanged, the other updates the label.
        /// </summary>
        private Border CreateSliderCard(string title, string description, double currentValue, double minValue, double maxValue, Action<double> onValueChanged)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            var sliderPanel = new Grid();
            sliderPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sliderPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Minimum and Maximum are set before Value in the initializer, so a currentValue
            // outside the range is clamped by the slider; no handler is attached yet, so the
            // starting value triggers neither.
            var slider = new Slider
            {
                Minimum = minValue,
                Maximum = maxValue,
                Value = currentValue,
                TickFrequency = 0.1,
                IsSnapToTickEnabled = false,
                Margin = new Thickness(0, 0, 15, 0)
            };
            // With snapping off, every small drag step raises ValueChanged, so onValueChanged runs
            // many times during one drag.
            slider.ValueChanged += (s, e) => onValueChanged(e.NewValue);
            Grid.SetColumn(slider, 0);
            sliderPanel.Children.Add(slider);

            var valueText = new TextBlock
            {
                Text = $"{Math.Round(currentValue * 100)}%",
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                MinWidth = 50,
                VerticalAlignment = VerticalAlignment.Center
            };
            slider.ValueChanged += (s, e) =>
            {
                // The label rounds with Math.Round, whose default rounds halves to even: 0.35
                // shows 35% and 0.125 shows 12%.
                valueText.Text = $"{Math.Round(e.NewValue * 100)}%";
            };
            Grid.SetColumn(valueText, 1);
            sliderPanel.Children.Add(valueText);

            panel.Children.Add(sliderPanel);
            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Test card with four buttons in a two-by-two grid that play sounds through one
        /// SoundManager made for this card.
        /// </summary>
        private Border CreateTestSoundCard()
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = "Test Sounds",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = "Test the different sound effects to preview how they sound.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            var buttonsPanel = new UniformGrid { Columns = 2, Rows = 2 };

            // Initialize SoundManager with current settings
            var soundManager = new SoundManager(null);
            // UpdateSettings is called only here, when the card is built; this card does not call
            // it again after later volume or toggle changes.
            if (ViewModel?.Settings != null)
            {
                soundManager.UpdateSettings(ViewModel.Settings);
            }

            // Each button passes forcePlay: true to its SoundManager method.
            var clickSoundButton = CreateSoundTestButton("Click Sound", () => soundManager.PlayClickSound(forcePlay: true));
            buttonsPanel.Children.Add(clickSoundButton);

            var hoverSoundButton = CreateSoundTestButton("Hover Sound", () => soundManager.PlayHoverSound(forcePlay: true));
            buttonsPanel.Children.Add(hoverSoundButton);

            var successButton = CreateSoundTestButton("Success Sound", () => soundManager.PlaySuccessSound(forcePlay: true));
            buttonsPanel.Children.Add(successButton);

            var errorButton = CreateSoundTestButton("Error Sound", () => soundManager.PlayErrorSound(forcePlay: true));
            buttonsPanel.Children.Add(errorButton);

            panel.Children.Add(buttonsPanel);
            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Three preset buttons for 10%, 40% and 80%. The one matching currentValue gets the
        /// PrimaryButton style and the others SecondaryButton; a click saves through onChange and
        /// restyles all three.
        /// </summary>
        private Border CreateVolumePresetCard(string title, string description, double currentValue, Action<double> onChange)
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = description,
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            var grid = new UniformGrid { Columns = 3 };

            // Helper to create one button
            Button CreateVolumeButton(string label, double value)
            {
                // The local function captures grid, currentValue and onChange; grid.Children is
                // read only inside the click handler, by which time all three buttons have been
                // added.
                var btn = new Button
                {
                    Content = label,
                    Padding = new Thickness(12, 8, 12, 8),
                    Margin = new Thickness(4),
                    Style = FindResource("SecondaryButton") as Style
                };

                // Highlight active preset
                if (Math.Abs(currentValue - value) < 0.001)
                {
                    // The tolerance of 0.001 absorbs small double differences: a stored 0.4000001
                    // still highlights Medium, while 0.5 highlights no button.
                    btn.Style = FindResource("PrimaryButton") as Style;
                }

                btn.Click += (s, e) =>
                {
                    // Update setting via callback
                    onChange(value);

                    // Visually update only within this same card
                    foreach (var child in grid.Children)
                    {
                        // Buttons are compared by reference, so only the clicked one becomes
                        // PrimaryButton; currentValue is read only when the buttons are built.
                        if (child is Button b)
                        {
                            b.Style = (b == btn)
                                ? FindResource("PrimaryButton") as Style
                                : FindResource("SecondaryButton") as Style;
                        }
                    }
                };

                return btn;
            }

            // Add the 3 preset buttons in a row
            grid.Children.Add(CreateVolumeButton("Low (10%)", 0.1));
            grid.Children.Add(CreateVolumeButton("Medium (40%)", 0.4));
            grid.Children.Add(CreateVolumeButton("High (80%)", 0.8));

            panel.Children.Add(grid);
            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Accent-colored button that calls playAction on each click; exceptions from playAction
        /// are not caught here.
        /// </summary>
        private Button CreateSoundTestButton(string label, Action playAction)
        {
            var button = new Button
            {
                Content = label,
                FontSize = 13,
                Padding = new Thickness(15, 8, 15, 8),
                Margin = new Thickness(5),
                Background = FindResource("Accent1Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            button.Click += (s, e) => playAction();

            return button;
        }

        /// <summary>
        /// Notifications page: an enable toggle, a reminder timing box, a sound toggle and a test
        /// button.
        /// </summary>
        private void LoadNotificationsSection()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };

            var title = new TextBlock
            {
                Text = "Notification Settings",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 20)
            };
            panel.Children.Add(title);

            // Settings content
            if (ViewModel?.Settings != null)
            {
                // Enable Notifications toggle
                var enableNotificationsCard = CreateToggleCard(
                    "Enable Notifications",
                    "Receive Windows notifications for upcoming events.",
                    ViewModel.Settings.EnableNotifications,
                    (isChecked) =>
                    {
                        ViewModel.Settings.EnableNotifications = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(enableNotificationsCard);

                // Notification Timing selection
                var notificationTimingCard = CreateNotificationTimingCard();
                panel.Children.Add(notificationTimingCard);

                // Notification Sounds toggle
                var notificationSoundsCard = CreateToggleCard(
                    "Notification Sounds",
                    "Play Windows system sound when notifications appear.",
                    ViewModel.Settings.EnableNotificationSounds,
                    (isChecked) =>
                    {
                        ViewModel.Settings.EnableNotificationSounds = isChecked;
                        SaveSettings();
                    });
                panel.Children.Add(notificationSoundsCard);

                // Test Notification card
                var testNotificationCard = CreateTestNotificationCard();
                panel.Children.Add(testNotificationCard);
            }

            ContentPanel.Children.Add(panel);
        }

        private Border CreateNotificationTimingCard()
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = "Reminder Timing",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = "Choose when you want to receive event reminders before the event starts.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            // Notification timing dropdown
            var comboBox = new ComboBox
            {
                FontSize = 14,
                Padding = new Thickness(10, 8, 10, 8),
                Background = FindResource("MediumBrush") as System.Windows.Media.Brush,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Left,
                MinWidth = 200
            };

            // Each item carries its NotificationTiming in Tag; selection and saving match on Tag,
            // never on the display text.
            comboBox.Items.Add(new ComboBoxItem { Content = "1 hour before", Tag = Models.NotificationTiming.OneHour });
            comboBox.Items.Add(new ComboBoxItem { Content = "30 minutes before", Tag = Models.NotificationTiming.ThirtyMinutes });
            comboBox.Items.Add(new ComboBoxItem { Content = "15 minutes before", Tag = Models.NotificationTiming.FifteenMinutes });

            // Set current selection
            if (ViewModel?.Settings != null)
            {
                // If the stored timing is none of the three values, no item is selected and the
                // box starts empty.
                foreach (ComboBoxItem item in comboBox.Items)
                {
                    if (item.Tag is Models.NotificationTiming timing && timing == ViewModel.Settings.NotificationTiming)
                    {
                        comboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            // The handler is attached after the first selection is set, so building the card does
            // not save.
            comboBox.SelectionChanged += (s, e) =>
            {
                if (comboBox.SelectedItem is ComboBoxItem selected && selected.Tag is Models.NotificationTiming timing)
                {
                    if (ViewModel?.Settings != null)
                    {
                        ViewModel.Settings.NotificationTiming = timing;
                        SaveSettings();
                    }
                }
            };

            panel.Children.Add(comboBox);

            card.Child = panel;
            return card;
        }

        /// <summary>
        /// Card whose button creates a new NotificationService and calls TestNotification on each
        /// click.
        /// </summary>
        private Border CreateTestNotificationCard()
        {
            var card = new Border
            {
                Background = FindResource("CardBrush") as System.Windows.Media.Brush,
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(20),
                Margin = new Thickness(0, 0, 0, 16),
                BorderThickness = new Thickness(1),
                BorderBrush = FindResource("BorderBrush") as System.Windows.Media.Brush
            };

            var panel = new StackPanel();

            var titleText = new TextBlock
            {
                Text = "Test Notification",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = FindResource("PrimaryTextBrush") as System.Windows.Media.Brush,
                Margin = new Thickness(0, 0, 0, 8)
            };
            panel.Children.Add(titleText);

            var descText = new TextBlock
            {
                Text = "Send a test notification to verify notifications are working correctly.",
                FontSize = 13,
                Foreground = FindResource("SecondaryTextBrush") as System.Windows.Media.Brush,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 12)
            };
            panel.Children.Add(descText);

            var button = new Button
            {
                Content = "Send Test Notification",
                FontSize = 13,
                Padding = new Thickness(20, 10, 20, 10),
                Background = FindResource("Accent2Brush") as System.Windows.Media.Brush,
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            button.Click += (s, e) =>
            {
                var notificationService = new Services.NotificationService();
                notificationService.TestNotification();
            };

            panel.Children.Add(button);

            card.Child = panel;
            return card;
        }
    }
}
