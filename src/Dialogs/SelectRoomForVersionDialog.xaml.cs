/*
 * Lets the user pick one room from a list supplied by the caller, with a live text filter. The
 * caller's list is kept as _allRooms, and each keystroke builds a new filtered list that replaces
 * the ListBox source. Selecting an item enables the select button, and either confirm handler
 * stores the chosen room and closes with a true result.
 */
using OutfitManager.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OutfitManager.Dialogs
{
    public partial class SelectRoomForVersionDialog : Window
    {
        /// <summary>
        /// Set by OK_Click or Select_Click, and only when a list item is selected, so a true
        /// dialog result always comes with a non-null room.
        /// </summary>
        public Room? SelectedRoom { get; private set; }

        /// <summary>
        /// The caller's list, kept by reference and never modified here.
        /// </summary>
        private List<Room> _allRooms;
        private List<Room> _filteredRooms;

        public SelectRoomForVersionDialog(List<Room> availableRooms)
        {
            InitializeComponent();
            _allRooms = availableRooms;
            _filteredRooms = new List<Room>(availableRooms);
            RoomsListBox.ItemsSource = _filteredRooms;
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both sides are lowercased, so matching ignores case: a room named 'Beach House'
            // matches 'BEACH'. Text is checked against the name and the category's enum name.
            var searchText = SearchTextBox.Text.ToLower();

            // Whitespace-only text counts as empty and shows every room again.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                _filteredRooms = new List<Room>(_allRooms);
            }
            else
            {
                _filteredRooms = _allRooms.Where(r =>
                    r.Name.ToLower().Contains(searchText) ||
                    r.Category.ToString().ToLower().Contains(searchText)
                ).ToList();
            }

            // Update ListBox
            RoomsListBox.ItemsSource = null;
            // Replacing the source discards the current selection along with the old list.
            RoomsListBox.ItemsSource = _filteredRooms;
        }

        private void RoomsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the select button usable only while an item is chosen.
            SelectButton.IsEnabled = RoomsListBox.SelectedItem != null;
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            SelectedRoom = RoomsListBox.SelectedItem as Room;
            DialogResult = true;
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Select_Click, this checks the selection itself and keeps the dialog open with
            // a prompt when nothing is chosen.
            if (RoomsListBox.SelectedItem is Room selectedRoom)
            {
                SelectedRoom = selectedRoom;
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please select a room from the list.", "No Selection",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
