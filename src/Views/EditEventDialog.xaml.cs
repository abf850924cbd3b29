/*
 * Loads an Event into the form controls, and on Save checks and parses the user's input, writes it
 * back into the event and closes with DialogResult true; Cancel, or turning down the prompt,
 * closes with false. For a virtual (recurring) instance, a prompt shown once the window has loaded
 * sets a flag. Save then turns the instance into a concrete event through RecurrenceService, saves
 * it through the main window's view model and adds it to AllEvents before the form values are
 * copied onto it. Time text can be a 24-hour value, a value with AM/PM, or, when the 12-hour
 * setting is on, a bare h:mm value paired with an AM/PM combo. SettingsService is read both when
 * the window is set up and again on each save.
 */
using OutfitManager.Models;
using OutfitManager.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace OutfitManager.Views
{
    public partial class EditEventDialog : Window
    {
        /// <summary>
        /// The event being edited. On saving a virtual instance it is replaced with the object
        /// returned by MaterializeInstance, so every later field write goes to that returned
        /// object.
        /// </summary>
        private Event _event;
        /// <summary>
        /// Taken from IsVirtual at construction and cleared once the instance has been
        /// materialized.
        /// </summary>
        private bool _isVirtualInstance = false;
        /// <summary>
        /// Set only when the user picks "Yes" in the Loaded prompt. Save_Click materializes only
        /// when this flag and _isVirtualInstance are both true.
        /// </summary>
        private bool _shouldMaterialize = false;

        public EditEventDialog(Event eventToEdit)
        {
            // Must run first, because LoadEventData and InitTimeUi both use the named controls it
            // creates.
            InitializeComponent();
            _event = eventToEdit;
            _isVirtualInstance = eventToEdit.IsVirtual;

            LoadEventData();
            InitTimeUi();

            // If editing a virtual instance, ask before creating a unique instance
            if (_isVirtualInstance)
            {
                // The prompt waits for Loaded instead of running in the constructor, so it appears
                // once the dialog exists and can be closed from inside the handler.
                Loaded += (s, e) =>
                {
                    // Full weekday and month names with a two-digit day, formatted with the
                    // current culture.
                    string dateStr = _event.EventDate.ToString("dddd, MMMM dd, yyyy");
                    var result = ShowCustomMessageBoxWithResult(
                       "Edit Recurring Event",
                       $"This will create a unique instance for {dateStr}.\nYou'll be able to assign a different outfit to this date.\n\nContinue?",
                       "Yes",
                       "No");

                    // Only an explicit "Yes" goes on. "No", or the box closed without either
                    // button (a null result), closes this dialog.
                    if (result != true)
                    {
                        DialogResult = false;
                        Close();
                        return;
                    }

                    _shouldMaterialize = true;
                };
            }
        }

        private void InitTimeUi()
        {
            try
            {
                // Settings are loaded fresh here. Any exception from loading them or touching the
                // combos is swallowed, which leaves the combos as the XAML set them.
                var settings = new SettingsService().LoadSettings();
                var use12 = settings.Use12HourClock;

                // Show or hide AM/PM combos depending on settings
                StartAmPmCombo.Visibility = use12 ? Visibility.Visible : Visibility.Collapsed;
                EndAmPmCombo.Visibility = use12 ? Visibility.Visible : Visibility.Collapsed;

                if (use12)
                {
                    // Ensure default selection
                    if (StartAmPmCombo.SelectedIndex < 0) StartAmPmCombo.SelectedIndex = 0; // AM
                    if (EndAmPmCombo.SelectedIndex < 0) EndAmPmCombo.SelectedIndex = 0; // AM
                }
            }
            catch { }
        }

        private void LoadEventData()
        {
            // Null Location and Notes become empty text, so the later Trim calls in Save_Click
            // never see null.
            EventNameTextBox.Text = _event.Name;
            EventDatePicker.SelectedDate = _event.EventDate;
            LocationTextBox.Text = _event.Location ?? "";
            NotesTextBox.Text = _event.Notes ?? "";

            // Select event type
            foreach (ComboBoxItem item in EventTypeComboBox.Items)
            {
                // The match compares each item's Tag text with the enum name. If no item matches,
                // nothing is selected here.
                if (item.Tag?.ToString() == _event.EventType.ToString())
                {
                    EventTypeComboBox.SelectedItem = item;
                    break;
                }
            }

            // Set all-day checkbox
            AllDayCheckBox.IsChecked = _event.IsAllDay;

            // Show/hide time panel
            if (_event.IsAllDay)
            {
                // All-day events leave both time boxes empty.
                TimeInputPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                TimeInputPanel.Visibility = Visibility.Visible;

                // Fill the separate fields
                if (_event.StartTime.HasValue)
                {
                    // Each box is filled only when its time has a value. The formatted text must
                    // be in a form that Save_Click can parse back.
                    StartTimeTextBox.Text = _event.FormattedStartTime ?? "";
                }

                if (_event.EndTime.HasValue)
                {
                    EndTimeTextBox.Text = _event.FormattedEndTime ?? "";
                }
            }

            // Show assigned outfit
            if (_event.AssignedOutfitId != null)
            {
                // Only the id is shown. No outfit lookup happens here.
                AssignedOutfitText.Text = $"Outfit ID: {_event.AssignedOutfitId}";
            }
            else
            {
                AssignedOutfitText.Text = "No outfit assigned";
            }
        }

        /// <summary>
        /// Checks run in order: name, date, then type. Each failure shows a box and returns,
        /// leaving the dialog open and the event unchanged. Times are parsed next, then a virtual
        /// instance is materialized, and only then are the fields written.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // Validate
            if (string.IsNullOrWhiteSpace(EventNameTextBox.Text))
            {
                ShowCustomMessageBox("Validation Error", "Please enter an event name.", "OK", null, () => { }, null);
                return;
            }

            if (!EventDatePicker.SelectedDate.HasValue)
            {
                ShowCustomMessageBox("Validation Error", "Please select an event date.", "OK", null, () => { }, null);
                return;
            }

            if (EventTypeComboBox.SelectedItem == null)
            {
                ShowCustomMessageBox("Validation Error", "Please select an event type.", "OK", null, () => { }, null);
                return;
            }

            // Both stay null when All Day is checked or a box is blank, so the save clears that
            // stored time.
            TimeSpan? startTime = null;
            TimeSpan? endTime = null;

            // A null IsChecked counts as not all-day.
            if (!(AllDayCheckBox.IsChecked ?? false))
            {
                // Use separate time fields
                if (!string.IsNullOrWhiteSpace(StartTimeTextBox.Text))
                {
                    string startTimeText = StartTimeTextBox.Text.Trim();
                    var settingsSvc = new SettingsService();
                    var settings = settingsSvc.LoadSettings();
                    // The 24-hour form is tried first. For example, "14:30" becomes 14 h 30 min,
                    // and no AM/PM lookup happens. With the 12-hour clock on, hours 01 to 12 go
                    // on to the AM/PM combo, so "03:00" with PM gives 15:00.
                    if (TimeSpan.TryParseExact(startTimeText, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out TimeSpan parsedStart) && !(settings.Use12HourClock && parsedStart.Hours >= 1 && parsedStart.Hours <= 12))
                    {
                        // With the 12-hour clock on, "14:30" is accepted here as 14:30 and "00:15"
                        // as 0:15, because hours 0 and 13 to 23 fall outside the 1 to 12
                        // exclusion.
                        startTime = parsedStart;
                    }
                    else if (DateTime.TryParseExact(startTimeText, new[] { "h:mm tt", "hh:mm tt", "h:mmtt", "hh:mmtt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDateTimeStart))
                    {
                        // Text carrying its own designator is read directly. For example, "3:15
                        // PM" gives 15:15 and "03:15PM" gives the same value, whatever the combo
                        // shows.
                        startTime = parsedDateTimeStart.TimeOfDay;
                    }
                    else
                    {
                        // If 12-hour mode, allow typing "3:00" and choose AM/PM
                        // Settings are read again at save time. Plain "h:mm" text falls back to
                        // the AM/PM combo only when the 12-hour clock is on; otherwise it is
                        // rejected.
                        if (settings.Use12HourClock && Regex.IsMatch(startTimeText, @"^\d{1,2}:\d{2}$"))
                        {
                            // Try combine with selected AM/PM
                            var selected = StartAmPmCombo.SelectedItem as ComboBoxItem;
                            // With no selection or no content the designator defaults to AM. For
                            // example, "9:30" with PM selected becomes "9:30 PM", which is 21:30.
                            var ampm = selected?.Content?.ToString() ?? "AM";
                            var combined = $"{startTimeText} {ampm}";
                            // Text the regex accepts can still fail here. For example, "25:00 PM"
                            // is not a valid 12-hour time, so the error box is shown.
                            if (DateTime.TryParseExact(combined, new[] { "h:mm tt", "hh:mm tt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedCombined))
                            {
                                startTime = parsedCombined.TimeOfDay;
                            }
                            else
                            {
                                ShowCustomMessageBox("Validation Error", "Invalid start time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                                return;
                            }
                        }
                        else
                        {
                            ShowCustomMessageBox("Validation Error", "Invalid start time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                            return;
                        }
                    }
                }

                // End time goes through the same three-step parse as the start time, using
                // EndAmPmCombo for the bare h:mm case.
                if (!(AllDayCheckBox.IsChecked ?? false) && !string.IsNullOrWhiteSpace(EndTimeTextBox.Text))
                {
                    string endTimeText = EndTimeTextBox.Text.Trim();
                    var settingsSvc = new SettingsService();
                    var settings = settingsSvc.LoadSettings();
                    if (TimeSpan.TryParseExact(endTimeText, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out TimeSpan parsedEnd) && !(settings.Use12HourClock && parsedEnd.Hours >= 1 && parsedEnd.Hours <= 12))
                    {
                        endTime = parsedEnd;
                    }
                    else if (DateTime.TryParseExact(endTimeText, new[] { "h:mm tt", "hh:mm tt", "h:mmtt", "hh:mmtt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDateTimeEnd))
                    {
                        endTime = parsedDateTimeEnd.TimeOfDay;
                    }
                    else
                    {
                        // If 12-hour mode, allow typing "3:00" and choose AM/PM
                        if (settings.Use12HourClock && Regex.IsMatch(endTimeText, @"^\d{1,2}:\d{2}$"))
                        {
                            // With no selection on EndAmPmCombo the designator also defaults to
                            // AM.
                            var selected = EndAmPmCombo.SelectedItem as ComboBoxItem;
                            var ampm = selected?.Content?.ToString() ?? "AM";
                            var combined = $"{endTimeText} {ampm}";
                            if (DateTime.TryParseExact(combined, new[] { "h:mm tt", "hh:mm tt" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedCombined))
                            {
                                endTime = parsedCombined.TimeOfDay;
                            }
                            else
                            {
                                ShowCustomMessageBox("Validation Error", "Invalid end time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                                return;
                            }
                        }
                        else
                        {
                            ShowCustomMessageBox("Validation Error", "Invalid end time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                            return;
                        }
                    }
                }
            }

            // Handle materialization if needed
            if (_isVirtualInstance && _shouldMaterialize)
            {
                // Materialize the virtual instance
                var recurrenceService = new RecurrenceService();

                _event = recurrenceService.MaterializeInstance(_event);

                // Save to the database, where the program uses one, and reload in main window
                if (Application.Current.MainWindow is MainWindow mainWindow &&
                    mainWindow.DataContext is ViewModels.MainViewModel viewModel)
                {
                    // The save and the Add both take place before the form values below are
                    // written to _event. If the main window or its DataContext is not of these
                    // types, the materialized event is neither saved nor added.
                    await viewModel.SaveEventToDatabaseAsync(_event);
                    viewModel.AllEvents.Add(_event);
                }

                // The dialog no longer treats _event as virtual once it has been replaced.
                _isVirtualInstance = false;
            }

            // Update event
            _event.Name = EventNameTextBox.Text.Trim();
            _event.EventDate = EventDatePicker.SelectedDate.Value;
            _event.Location = LocationTextBox.Text.Trim();
            _event.Notes = NotesTextBox.Text.Trim();
            _event.IsAllDay = AllDayCheckBox.IsChecked ?? false;

            // Set times (store parsed TimeSpan values); an all-day save clears them.
            _event.StartTime = startTime;
            _event.EndTime = endTime;

            // Get event type
            if (EventTypeComboBox.SelectedItem is ComboBoxItem selectedType)
            {
                // A Tag that is not an EventType name leaves the event's existing type unchanged.
                if (Enum.TryParse<EventType>(selectedType.Tag?.ToString(), out EventType eventType))
                {
                    _event.EventType = eventType;
                }
            }

            // True tells the code that called ShowDialog that the edits were applied to the event.
            DialogResult = true;
            Close();
        }

        private void AllDayCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks matter because Checked can fire while InitializeComponent is still
            // building the window, before later controls exist.
            if (TimeInputPanel != null)
            {
                TimeInputPanel.Visibility = Visibility.Collapsed;
            }

            // Clear time fields
            if (StartTimeTextBox != null) StartTimeTextBox.Text = string.Empty;
            if (EndTimeTextBox != null) EndTimeTextBox.Text = string.Empty;
        }

        private void AllDayCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking does not restore earlier times, so the cleared boxes stay empty.
            TimeInputPanel.Visibility = Visibility.Visible;
        }

        private void TimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only allow numbers and colon
            Regex regex = new Regex(@"^[0-9:]+$");
            // Setting Handled to true drops the typed text. For example, "a" or "-" is rejected.
            // Length is not limited here, so Save_Click's parsing is what rejects text like
            // "123:45".
            e.Handled = !regex.IsMatch(e.Text);

            // Auto-add colon after 2 digits
            if (sender is TextBox textBox && e.Text.Length == 1 && char.IsDigit(e.Text[0]))
            {
                string currentText = textBox.Text;
                // SelectionStart is the caret position before the new character is inserted.
                int cursorPos = textBox.SelectionStart;

                // After exactly two digits with the caret at the end, the colon is inserted
                // before the new digit. For example, "12" plus "3" becomes "12:3" with the caret
                // at 4, while "9:" plus "3" stays "9:3". Handled stops WPF from inserting the
                // digit a second time.
                if (currentText.Length == 2 && cursorPos == 2 && !currentText.Contains(':'))
                {
                    textBox.Text = currentText + ":" + e.Text;
                    textBox.SelectionStart = 4;
                    e.Handled = true;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Shows a modal box owned by this window or the main window. The validation calls pass an
        /// empty action for the single "OK" button and null for the second.
        /// </summary>
        private void ShowCustomMessageBox(string title, string message, string button1Text, string button2Text,
        Action button1Action, Action button2Action)
        {
            CustomMessageBox customMessageBox = new CustomMessageBox(
                title,
                message,
                button1Text,
                button2Text,
                button1Action,
                button2Action);

            // Center in the parent window if this window has already been loaded; otherwise center in main window
            if (IsLoaded)
            {
                customMessageBox.Owner = this;
            }
            else
            {
                customMessageBox.Owner = Application.Current.MainWindow;
            }
            // ShowDialog blocks until the box closes, so the caller's return happens afterward.
            customMessageBox.ShowDialog();
        }

        private bool? ShowCustomMessageBoxWithResult(string title, string message, string button1Text, string button2Text)
        {
            // Stays null unless one of the two button actions runs, for example when the box is
            // closed some other way.
            bool? result = null;
            CustomMessageBox customMessageBox = new CustomMessageBox(
                title,
                message,
                button1Text,
                button2Text,
                () => result = true,  // Button1 action: set result to true
                () => result = false);  // Button2 action: set result to false

            // Center in the parent window if this window has already been loaded; otherwise center in main window
            if (IsLoaded)
            {
                customMessageBox.Owner = this;
            }
            else
            {
                customMessageBox.Owner = Application.Current.MainWindow;
            }
            customMessageBox.ShowDialog();
            // Returns true for the first button, false for the second, and null otherwise. The
            // Loaded prompt treats anything but true as a refusal.
            return result;
        }
    }
}
