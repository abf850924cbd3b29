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
        /// Set only by OK_Click, and only when a list item is selected, so a true dialog result
        /// always comes with a non-null room.
        /// </summary>
        public Room? SelectedRoom { get; private set; }

        public SelectRoomForVersionDialog(List<Room> availableRooms)
        {
            InitializeComponent();
            RoomsListBox.ItemsSource = availableRooms;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the dialog stays open and shows a hint, so OK never closes
            // with a null selection.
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
