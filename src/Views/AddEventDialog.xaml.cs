/*
 * Collects an event's name, type, date, optional start and end times and a recurrence choice, and
 * on confirmation builds an Event exposed through NewEvent with DialogResult true. Both
 * constructors run InitializeComponent first, then set the date, pick the first event type and
 * call InitTimeUi, which reads the 12-hour clock setting to show or hide the AM/PM combos.
 * CreateEvent_Click checks the name, then the type, then each time box, and stops at the first
 * failure after showing a modal message. NewEvent is only assigned once every check passes. The
 * checkbox handlers toggle panels, and the preview handler limits the time boxes to digits and
 * colons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OutfitManager.Models;
using OutfitManager.Services;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OutfitManager.Views
{
    public partial class AddEventDialog : Window
    {
        /// <summary>
        /// Assigned only in CreateEvent_Click after validation, so it stays null when the dialog is
        /// cancelled or closed.
        /// </summary>
        public Event NewEvent { get; private set; }

        public AddEventDialog()
        {
            InitializeComponent();
            // Defaults the date to today; CreateEvent_Click also falls back to today if the picker
            // is cleared.
            EventDatePicker.SelectedDate = DateTime.Today;
            EventTypeComboBox.SelectedIndex = 0; // Select first event type
            InitTimeUi();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that the given date is preselected.
        /// </summary>
        public AddEventDialog(DateTime selectedDate)
        {
            InitializeComponent();
            EventDatePicker.SelectedDate = selectedDate;
            EventTypeComboBox.SelectedIndex = 0; // Select first event type
            InitTimeUi();
        }

        /// <summary>
        /// Settings are loaded here only to decide whether the AM/PM selectors appear. If loading
        /// throws, the empty catch leaves the combos as the markup declares them.
        /// </summary>
        private void InitTimeUi()
        {
            try
            {
                var settingsService = new SettingsService();
                var settings = settingsService.LoadSettings();
                if (settings.Use12HourClock)
                {
                    StartAmPmCombo.Visibility = Visibility.Visible;
                    EndAmPmCombo.Visibility = Visibility.Visible;
                    // default to AM
                    if (StartAmPmCombo.SelectedIndex < 0) StartAmPmCombo.SelectedIndex = 0;
                    if (EndAmPmCombo.SelectedIndex < 0) EndAmPmCombo.SelectedIndex = 0;
                }
                else
                {
                    StartAmPmCombo.Visibility = Visibility.Collapsed;
                    EndAmPmCombo.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        /// <summary>
        /// Each failed check shows a modal message and returns without closing, so the user can
        /// correct the input and click again.
        /// </summary>
        private void CreateEvent_Click(object sender, RoutedEventArgs e)
        {
            DebugLogger.LogInfo("AddEventDialog.CreateEvent_Click started");
            
            // Validate input
            if (string.IsNullOrWhiteSpace(EventNameTextBox.Text))
            {
                DebugLogger.LogWarning("Event name is empty");
                ShowCustomMessageBox("Validation Error", "Please enter an event name.", "OK", null, () => { }, null);
                return;
            }

            // Reads the Tag of the selected item, not its display text. The Tag must be spelled as
            // an EventType member, because Enum.Parse below throws otherwise. A null selection or
            // a missing Tag gives null and is rejected here.
            var eventTypeValue = ((ComboBoxItem)EventTypeComboBox.SelectedItem)?.Tag?.ToString();
            if (string.IsNullOrEmpty(eventTypeValue))
            {
                DebugLogger.LogWarning("Event type not selected");
                ShowCustomMessageBox("Validation Error", "Please select an event type.", "OK", null, () => { }, null);
                return;
            }

            DebugLogger.LogInfo($"Creating event: Name='{EventNameTextBox.Text}', Type='{eventTypeValue}', Date='{EventDatePicker.SelectedDate}'");

            // Parse optional time fields (HH:MM) only if not all-day
            TimeSpan? parsedStart = null;
            TimeSpan? parsedEnd = null;
            // A null check state counts as all-day, so times are parsed only when the box is
            // explicitly unchecked. An empty time box is allowed and leaves that time null.
            bool isAllDay = AllDayCheckBox.IsChecked ?? true;
            if (!isAllDay && !string.IsNullOrWhiteSpace(StartTimeTextBox.Text))
            {
                // Accept "HH:mm" 24h OR "h:mm tt" 12h forms
                var txt = StartTimeTextBox.Text.Trim();
                // Settings are reloaded on each click rather than reused from InitTimeUi, so
                // parsing follows the stored setting at that moment.
                var settingsService = new SettingsService();
                var settings = settingsService.LoadSettings();
                // The 24h form needs exactly two-digit hours and minutes, e.g. "09:05". "9:05"
                // fails here and falls through to the 12-hour attempts, and so do hours 01 to 12
                // when the 12-hour clock is on, so that "03:00" with PM gives 15:00.
                if (TimeSpan.TryParseExact(txt, "hh\\:mm", CultureInfo.InvariantCulture, out var ts) && !(settings.Use12HourClock && ts.Hours >= 1 && ts.Hours <= 12))
                {
                    parsedStart = ts; // 24h parse
                }
                else if (DateTime.TryParseExact(txt, new[] { "h:mm tt", "hh:mm tt", "h:mmtt", "hh:mmtt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtFull))
                {
                    parsedStart = dtFull.TimeOfDay;
                }
                else
                {
                    // Try 12-hour with separate AM/PM control for short forms like "9:05"
                    // A bare "9:05" is only read as 12-hour when that setting is on, with the
                    // AM/PM combo supplying the suffix. For example "9:05" with PM gives 21:05.
                    // With the setting off, "9:05" is rejected.
                    if (settings.Use12HourClock && Regex.IsMatch(txt, @"^\d{1,2}:\d{2}$"))
                    {
                        // Falls back to AM when no combo item is selected or its content is null.
                        var ampm = (StartAmPmCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "AM";
                        var combined = txt + " " + ampm;
                        if (DateTime.TryParseExact(combined, new[] { "h:mm tt", "hh:mm tt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtCombined))
                        {
                            parsedStart = dtCombined.TimeOfDay;
                        }
                    }
                }
                // Still null only when every attempt failed. For example, "25:00" fails the 24h
                // form and both 12-hour forms.
                if (parsedStart == null)
                {
                    ShowCustomMessageBox("Validation Error", "Invalid start time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                    return;
                }
            }
            // Same three-step parse as the start time, but using the end AM/PM combo. The two
            // times are parsed independently, so either may be given without the other.
            if (!isAllDay && !string.IsNullOrWhiteSpace(EndTimeTextBox.Text))
            {
                var txt = EndTimeTextBox.Text.Trim();
                var settingsService = new SettingsService();
                var settings = settingsService.LoadSettings();
                if (TimeSpan.TryParseExact(txt, "hh\\:mm", CultureInfo.InvariantCulture, out var ts) && !(settings.Use12HourClock && ts.Hours >= 1 && ts.Hours <= 12))
                {
                    parsedEnd = ts; // 24h parse
                }
                else if (DateTime.TryParseExact(txt, new[] { "h:mm tt", "hh:mm tt", "h:mmtt", "hh:mmtt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtFull))
                {
                    parsedEnd = dtFull.TimeOfDay;
                }
                else
                {
                    if (settings.Use12HourClock && Regex.IsMatch(txt, @"^\d{1,2}:\d{2}$"))
                    {
                        var ampm = (EndAmPmCombo.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "AM";
                        var combined = txt + " " + ampm;
                        if (DateTime.TryParseExact(combined, new[] { "h:mm tt", "hh:mm tt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtCombined))
                        {
                            parsedEnd = dtCombined.TimeOfDay;
                        }
                    }
                }
                if (parsedEnd == null)
                {
                    ShowCustomMessageBox("Validation Error", "Invalid end time format. Use 'HH:MM' (24h) or 'h:MM AM/PM'.", "OK", null, () => { }, null);
                    return;
                }
            }

            // Each confirmation gets a fresh Guid. Location and Notes are stored exactly as typed,
            // including empty strings.
            NewEvent = new Event
            {
                Id = Guid.NewGuid(),
                Name = EventNameTextBox.Text,
                EventType = Enum.Parse<EventType>(eventTypeValue),
                EventDate = EventDatePicker.SelectedDate ?? DateTime.Today,
                Location = LocationTextBox.Text,
                Notes = NotesTextBox.Text
            };

            // Apply all-day/time and optional recurrence template extensions
            NewEvent.IsAllDay = isAllDay;
            // For all-day events, StartTime and EndTime are not assigned here.
            if (!isAllDay)
            {
                NewEvent.StartTime = parsedStart;
                NewEvent.EndTime = parsedEnd;
            }
            // A recurring event is flagged as a template. If no recurrence item is selected, or
            // its Tag does not parse as a RecurrenceType, RecurrenceType and RecurrenceInterval
            // keep whatever the Event starts with.
            if (IsRecurringCheckBox.IsChecked == true)
            {
                NewEvent.IsRecurring = true;
                NewEvent.IsTemplate = true; // parent template
                // Grab selected recurrence type
                if (RecurrenceTypeComboBox.SelectedItem is ComboBoxItem selItem)
                {
                    var tag = selItem.Tag?.ToString();
                    if (Enum.TryParse<RecurrenceType>(tag, out var rType))
                    {
                        NewEvent.RecurrenceType = rType;
                        // Map simple interval semantics: BiWeekly repeats every 2, others every 1.
                        NewEvent.RecurrenceInterval = rType == RecurrenceType.BiWeekly ? 2 : 1;
                    }
                }
                DebugLogger.LogInfo($"Event created as recurring template: RecurrenceType={NewEvent.RecurrenceType}");
            }
            
            DebugLogger.LogInfo($"Event created with ID: {NewEvent.Id}, IsAllDay: {isAllDay}, StartTime: {parsedStart}, EndTime: {parsedEnd}");
            
            DebugLogger.LogInfo($"Setting DialogResult = true and closing dialog");
            // Setting DialogResult makes ShowDialog return true to the caller, which then reads
            // NewEvent.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The null check covers the event firing during InitializeComponent, before
        /// RecurrencePanel has been connected.
        /// </summary>
        private void IsRecurringCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (RecurrencePanel != null)
            {
                RecurrencePanel.Visibility = Visibility.Visible;
            }
        }

        private void IsRecurringCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (RecurrencePanel != null)
            {
                RecurrencePanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears both time boxes, so text hidden while all-day is on is not picked up after the
        /// box is unchecked again. The null checks cover the event firing during markup loading.
        /// </summary>
        private void AllDayCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (TimeInputPanel != null)
            {
                TimeInputPanel.Visibility = Visibility.Collapsed;
            }
            if (StartTimeTextBox != null) StartTimeTextBox.Text = string.Empty;
            if (EndTimeTextBox != null) EndTimeTextBox.Text = string.Empty;
        }

        private void AllDayCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TimeInputPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rejects any composed text that contains characters other than digits and colons. For
        /// example, with "09" in the box and the caret at the end, typing "3" makes the text
        /// "09:3".
        /// </summary>
        private void TimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("^[0-9:]+$");
            e.Handled = !regex.IsMatch(e.Text);
            
            // Auto-insert colons for HH:MM format
            if (sender is TextBox textBox && e.Text.Length == 1 && char.IsDigit(e.Text[0]))
            {
                var currentText = textBox.Text;
                var selectionStart = textBox.SelectionStart;
                
                // If we have 2 digits and user types a third, add colon
                if (currentText.Length == 2 && selectionStart == 2 && !currentText.Contains(':'))
                {
                    textBox.Text = currentText + ":" + e.Text;
                    // Puts the caret after the newly typed digit, which sits at index 4 once the
                    // colon has been inserted.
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
        /// The close button behaves like Cancel, so the caller sees false and NewEvent stays unset.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        /// <summary>
        /// The message box is owned by this window and shown modally, so it stays above the dialog
        /// and blocks it until dismissed.
        /// </summary>
        private void ShowCustomMessageBox(string title, string message, string button1Text, string button2Text, Action button1Action, Action button2Action)
        {
            var dialog = new CustomMessageBox(title, message, button1Text, button2Text, button1Action, button2Action);
            dialog.Owner = this;
            dialog.ShowDialog();
        }
    }
}
