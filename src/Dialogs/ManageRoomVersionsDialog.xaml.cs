/*
 * Lets the user attach other rooms to a main room as version slots V2 to V5 and detach them again.
 * LoadVersions reads the links from the database, resolves each to its room, and fills
 * _currentVersions keyed by slot index. UpdateSlotUI then points each slot's button at either the
 * link or the unlink handler. Both handlers read the slot index from the button's Tag, call the
 * version service and reload everything, so the dictionary and the buttons are rebuilt from the
 * database after every change.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OutfitManager.Dialogs
{
    public partial class ManageRoomVersionsDialog : Window
    {
        private Room _mainRoom;
        private DatabaseService _databaseService;
        private VersionManagementService _versionService;
        /// <summary>
        /// Rebuilt on every load. A link whose room cannot be found is left out, so its slot shows
        /// as empty.
        /// </summary>
        private Dictionary<int, Room?> _currentVersions; // versionIndex -> Room (null if no version linked)

        public ManageRoomVersionsDialog(Room mainRoom, DatabaseService databaseService)
        {
            InitializeComponent();
            _mainRoom = mainRoom;
            _databaseService = databaseService;
            // Link changes go through this service, while reads go straight to the database
            // service.
            _versionService = new VersionManagementService(databaseService);
            _currentVersions = new Dictionary<int, Room?>();

            // Loading waits for the Loaded event, so the constructor returns before any database
            // work starts.
            Loaded += ManageRoomVersionsDialog_Loaded;
        }

        private async void ManageRoomVersionsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            TitleTextBlock.Text = $"Manage Versions: {_mainRoom.Name}";
            MainRoomNameTextBlock.Text = _mainRoom.Name;
            await LoadVersions();
        }

        private async Task LoadVersions()
        {
            try
            {
                // Load all versions
                var versions = await _databaseService.GetRoomVersionsAsync(_mainRoom.Id);
                // Cleared before refilling so a slot that was just unlinked shows as empty after
                // the reload.
                _currentVersions.Clear();

                foreach (var version in versions)
                {
                    // One room lookup per link, awaited one after another.
                    var versionRoom = await _databaseService.GetRoomAsync(version.VersionRoomId);
                    if (versionRoom != null)
                    {
                        // Keyed by VersionIndex, so if two links share an index only the last one
                        // read is kept.
                        _currentVersions[version.VersionIndex] = versionRoom;
                    }
                }

                // Update UI for each slot
                // Slot 0 = V2 (index 0), Slot 1 = V3 (index 1), Slot 2 = V4 (index 2), Slot 3 = V5 (index 3)
                UpdateSlotUI(0, V2NameTextBlock, V2ActionButton);
                UpdateSlotUI(1, V3NameTextBlock, V3ActionButton);
                UpdateSlotUI(2, V4NameTextBlock, V4ActionButton);
                UpdateSlotUI(3, V5NameTextBlock, V5ActionButton);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading versions: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Both handlers are removed before one is added because the same button switches between
        /// link and unlink across reloads. Removing a handler that is not attached does nothing, so
        /// the button never ends up with both.
        /// </summary>
        private void UpdateSlotUI(int versionIndex, TextBlock nameTextBlock, Button actionButton)
        {
            if (_currentVersions.ContainsKey(versionIndex))
            {
                // Room is linked
                var versionRoom = _currentVersions[versionIndex];
                nameTextBlock.Text = versionRoom.Name;
                nameTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("PrimaryTextBrush");
                actionButton.Content = "Unlink";
                // The Tag is how the shared click handlers learn which slot they act on.
                actionButton.Tag = versionIndex;
                actionButton.Click -= LinkVersion_Click;
                actionButton.Click -= UnlinkVersion_Click;
                actionButton.Click += UnlinkVersion_Click;
            }
            else
            {
                // Slot is empty
                nameTextBlock.Text = "No version linked";
                nameTextBlock.Foreground = (System.Windows.Media.Brush)FindResource("SecondaryTextBrush");
                actionButton.Content = "Link Room";
                actionButton.Tag = versionIndex;
                actionButton.Click -= UnlinkVersion_Click;
                actionButton.Click -= LinkVersion_Click;
                actionButton.Click += LinkVersion_Click;
            }
        }

        private async void LinkVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Button button)) return;
                // The cast holds because UpdateSlotUI sets an int Tag before it wires this
                // handler.
                int versionIndex = (int)button.Tag;

                // Get all available rooms (not the main room and not already linked), the main
                // window's own copies, so a linked room keeps its new name there.
                var allRooms = (Application.Current.MainWindow?.DataContext as ViewModels.MainViewModel)?.Rooms.ToList()
                    ?? await _databaseService.GetRoomsAsync();
                // Leaves out the main room and any room already in a slot, so one room cannot fill
                // two slots.
                var availableRooms = allRooms
                    .Where(r => r.Id != _mainRoom.Id) // Not the main room
                    .Where(r => !_currentVersions.Values.Any(v => v.Id == r.Id)) // Not already linked
                    .ToList();

                if (availableRooms.Count == 0)
                {
                    MessageBox.Show("No available rooms to link. All rooms are either the main room or already linked as versions.",
                        "No Rooms Available", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Show selection dialog
                var selectionDialog = new SelectRoomForVersionDialog(availableRooms);
                // Requires both a true result and a chosen room, so a cancelled dialog changes
                // nothing.
                if (selectionDialog.ShowDialog() == true && selectionDialog.SelectedRoom != null)
                {
                    await _versionService.LinkRoomAsVersionAsync(_mainRoom, selectionDialog.SelectedRoom, versionIndex);
                    await LoadVersions(); // Refresh UI
                    // The label is index + 2: index 0 shows as V2 and index 3 as V5.
                    MessageBox.Show($"Successfully linked '{selectionDialog.SelectedRoom.Name}' as V{versionIndex + 2}.",
                        "Version Linked", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error linking version: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void UnlinkVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Button button)) return;
                int versionIndex = (int)button.Tag;
                // Returns quietly if the slot is no longer in the dictionary.
                if (!_currentVersions.ContainsKey(versionIndex)) return;

                var versionRoom = _currentVersions[versionIndex];
                var result = MessageBox.Show(
                    $"Are you sure you want to unlink '{versionRoom.Name}' from V{versionIndex + 2}?\n\n" +
                    "The room will not be deleted, just unlinked from this version slot.",
                    "Confirm Unlink",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // The service gets the main room id and the slot index, not the version room.
                    await _versionService.UnlinkRoomVersionAsync(_mainRoom.Id, versionIndex);
                    await LoadVersions(); // Refresh UI
                    MessageBox.Show($"Successfully unlinked '{versionRoom.Name}' from V{versionIndex + 2}.",
                        "Version Unlinked", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error unlinking version: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Returns true whether or not anything changed, since each link and unlink is saved as
            // it happens.
            DialogResult = true;
            Close();
        }
    }
}
