/*
 * Asks the user to pick one room for an event and hands the room's id back through SelectedRoomId.
 * Each listed room has a radio button whose Tag holds the Room, and on confirm the visual tree is
 * searched for the checked one. The event supplies only the heading text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OutfitManager.Models;

namespace OutfitManager.Views
{
    public partial class AssignRoomDialog : Window
    {
        private readonly Event _event;
        /// <summary>
        /// Stays null unless AssignRoom_Click finds a checked room, so it is meaningful only after
        /// a true DialogResult.
        /// </summary>
        public Guid? SelectedRoomId { get; private set; }

        public AssignRoomDialog(List<Room> rooms, Event eventToAssign)
        {
            InitializeComponent();
            _event = eventToAssign;
            EventNameText.Text = $"Event: {_event.Name}";
            RoomsListBox.ItemsSource = rooms;
        }

        private void AssignRoom_Click(object sender, RoutedEventArgs e)
        {
            var selectedRadioButton = FindSelectedRadioButton();
            // A checked button whose Tag is not a Room counts as no selection and shows the
            // warning.
            if (selectedRadioButton?.Tag is Room selectedRoom)
            {
                SelectedRoomId = selectedRoom.Id;
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please select a room.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private RadioButton? FindSelectedRadioButton()
        {
            return this.FindVisualChild<RadioButton>(RoomsListBox, rb => rb.IsChecked == true);
        }

        /// <summary>
        /// Depth-first search that tests each child before its own children, so the first match in
        /// tree order wins; returns null when nothing matches.
        /// </summary>
        private T? FindVisualChild<T>(DependencyObject parent, Func<T, bool> predicate) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild && predicate(typedChild))
                    return typedChild;

                var result = FindVisualChild(child, predicate);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // SelectedRoomId stays null.
            DialogResult = false;
            Close();
        }
    }
}
