/*
 * Lets the user pick one outfit for a single event and writes that choice onto the event. The
 * constructor reads the event and the main window's view model, shows the current assignment,
 * loads every outfit and pre-selects the assigned one. Typing in the search box re-filters the
 * shared _allOutfits list. Clicking an item moves the single IsSelected flag and _selectedOutfit
 * to that outfit. Assign sets AssignedOutfitId, first turning a virtual recurring instance into a
 * saved event; Remove clears the id; Cancel and Close leave the event untouched and report false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OutfitManager.Models;
using OutfitManager.Services;
using OutfitManager.ViewModels;

namespace OutfitManager.Views
{
    public partial class AssignOutfitDialog : Window
    {
        /// <summary>
        /// Not readonly because Assign_Click assigns the materialized event. MaterializeInstance
        /// returns the same object, so the outfit id is set on the event passed in.
        /// </summary>
        private Models.Event _event;
        /// <summary>
        /// Taken from the main window's DataContext. The explicit cast throws if that object is
        /// another type, and gives null if it is null, which the ?. calls below allow for.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        private List<Outfit> _allOutfits = new();
        /// <summary>
        /// Null until an outfit is clicked or the event already has a matching one; Assign_Click
        /// will not assign while it is null.
        /// </summary>
        private Outfit? _selectedOutfit;

        public AssignOutfitDialog(Models.Event eventToAssign)
        {
            InitializeComponent();
            _event = eventToAssign;
            _mainViewModel = (MainViewModel)Application.Current.MainWindow.DataContext;

            LoadEventData();
            LoadOutfits();
        }

        private void LoadEventData()
        {
            EventNameText.Text = _event.Name;
            EventDateText.Text = _event.EventDate.ToString("dddd, MMMM dd, yyyy");

            // Show currently assigned outfit
            if (_event.AssignedOutfitId.HasValue)
            {
                var currentOutfit = _mainViewModel?.GetAllOutfits()
                    .FirstOrDefault(o => o.Id == _event.AssignedOutfitId.Value);

                if (currentOutfit != null)
                {
                    CurrentOutfitText.Text = currentOutfit.Name;
                }
                else
                {
                    // The id may match no outfit in the collection, so the text says so instead of
                    // showing an empty name.
                    CurrentOutfitText.Text = "Assigned outfit not found";
                }
            }
            else
            {
                CurrentOutfitText.Text = "No outfit assigned";
            }
        }

        private void LoadOutfits()
        {
            _allOutfits = _mainViewModel?.GetAllOutfits().ToList() ?? new List<Outfit>();

            // Mark currently assigned outfit as selected
            if (_event.AssignedOutfitId.HasValue)
            {
                var currentOutfit = _allOutfits.FirstOrDefault(o => o.Id == _event.AssignedOutfitId.Value);
                if (currentOutfit != null)
                {
                    // Pre-selecting the current outfit means pressing Assign without clicking
                    // anything keeps it.
                    currentOutfit.IsSelected = true;
                    _selectedOutfit = currentOutfit;
                }
            }

            FilterOutfits();
        }

        private void FilterOutfits()
        {
            // Lower-casing both the search text and each field makes the match case-insensitive. A
            // blank or whitespace-only search shows the full list, but the text is not trimmed, so
            // a leading space stays part of the substring.
            string searchText = SearchTextBox?.Text?.ToLower() ?? "";

            if (string.IsNullOrWhiteSpace(searchText))
            {
                OutfitList.ItemsSource = _allOutfits;
                return;
            }

            // An outfit matches when the text occurs in its name, its category's ToString value or
            // its tags; a null or empty Tags string is skipped.
            var filtered = _allOutfits.Where(o =>
                o.Name.ToLower().Contains(searchText) ||
                o.Category.ToString().ToLower().Contains(searchText) ||
                (!string.IsNullOrEmpty(o.Tags) && o.Tags.ToLower().Contains(searchText))
            ).ToList();

            OutfitList.ItemsSource = filtered;
        }

        private void OutfitItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is Outfit outfit)
            {
                // Clear previous selection
                foreach (var o in _allOutfits)
                {
                    // Every outfit is cleared, including ones hidden by the current filter, so at
                    // most one stays flagged.
                    o.IsSelected = false;
                }

                // Select the clicked outfit
                outfit.IsSelected = true;
                _selectedOutfit = outfit;

                // Refresh the list to show selection
                FilterOutfits();
            }
        }

        /// <summary>
        /// async void because it is an event handler; the dialog closes only after the awaited save
        /// completes.
        /// </summary>
        private async void Assign_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedOutfit != null)
            {
                // If this is a virtual recurring instance, materialize it first
                if (_event.IsVirtual)
                {
                    // A virtual instance is materialized, saved and added to AllEvents before the
                    // outfit id is set, so the id lands on the event now held in _event.
                    var recurrenceService = new RecurrenceService();

                    // Materialize the virtual instance
                    _event = recurrenceService.MaterializeInstance(_event);

                    // Save it to the database, where the program uses one
                    await _mainViewModel.SaveEventToDatabaseAsync(_event);

                    // Add to all events collection
                    _mainViewModel?.AllEvents.Add(_event);
                }

                _event.AssignedOutfitId = _selectedOutfit.Id;
                // Setting DialogResult on a window opened with ShowDialog ends it and returns true
                // to the caller.
                DialogResult = true;
                Close();
            }
            else
            {
                // The OK button's action does nothing, so the dialog stays open for another pick.
                ShowCustomMessageBox("No Outfit Selected", "Please select an outfit to assign.", "OK", null, () => { });
            }
        }

        private void RemoveAssignment_Click(object sender, RoutedEventArgs e)
        {
            // No materializing happens here; the id is cleared on whatever event is held in
            // _event.
            _event.AssignedOutfitId = null;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel and Close both report false and leave the event as it was.
            DialogResult = false;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterOutfits();
        }

        private void ShowCustomMessageBox(string title, string message, string button1Text, string? button2Text, Action button1Action, Action? button2Action = null)
        {
            // Owner ties the message box to this dialog, and ShowDialog blocks until it is closed.
            var customMessageBox = new CustomMessageBox(title, message, button1Text, button2Text, button1Action, button2Action)
            {
                Owner = this
            };
            customMessageBox.ShowDialog();
        }
    }
}
