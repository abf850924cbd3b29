/*
 * Code-behind that turns clicks on the calendar into calls on the CalendarViewModel in its
 * DataContext: paging by the current view mode, switching modes, jumping to today, and selecting a
 * day or an event. Presses on day cells set SelectedDay and right presses on event items set
 * SelectedEvent. The add, view, edit, assign and delete commands act on those selections and do
 * nothing, or only log, while they are null. Changes to existing events are stored through the
 * main window's MainViewModel and followed by UpdateCalendar, while a newly created event is only
 * handed to EventCreated subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OutfitManager.Models;
using OutfitManager.ViewModels;

namespace OutfitManager.Views
{
    public partial class CalendarGrid : UserControl
    {
        /// <summary>
        /// Read anew from DataContext on every access, so it is null whenever the DataContext is
        /// missing or is not a CalendarViewModel; each handler checks it before use.
        /// </summary>
        public CalendarViewModel? ViewModel => DataContext as CalendarViewModel;

        /// <summary>
        /// The main window's view model, which stores the events the calendar lays out.
        /// </summary>
        private static MainViewModel? MainViewModel => System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;

        /// <summary>
        /// Raised by AddEvent_Click with the event built in AddEventDialog; the control does not
        /// store that event itself, so with no handler attached the new event goes nowhere.
        /// </summary>
        public event System.EventHandler<Event>? EventCreated;

        public CalendarGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the range back by one unit of the current mode (a month, a week or a day); a
        /// ViewMode outside these three cases changes nothing.
        /// </summary>
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            switch (ViewModel.ViewMode)
            {
                case CalendarViewMode.Month:
                    ViewModel.PreviousMonth();
                    break;
                case CalendarViewMode.Week:
                    ViewModel.PreviousWeek();
                    break;
                case CalendarViewMode.Day:
                    ViewModel.PreviousDay();
                    break;
            }
        }

        /// <summary>
        /// Mirror of Previous_Click, moving forward by one month, week or day according to
        /// ViewMode.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;

            switch (ViewModel.ViewMode)
            {
                case CalendarViewMode.Month:
                    ViewModel.NextMonth();
                    break;
                case CalendarViewMode.Week:
                    ViewModel.NextWeek();
                    break;
                case CalendarViewMode.Day:
                    ViewModel.NextDay();
                    break;
            }
        }

        private void MonthView_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ViewMode = CalendarViewMode.Month;
        }

        private void WeekView_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ViewMode = CalendarViewMode.Week;
        }

        private void DayView_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ViewMode = CalendarViewMode.Day;
        }

        private void Today_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.GoToToday();
        }

        /// <summary>
        /// The sender must be a Border whose DataContext is a CalendarDay; presses on anything
        /// else, or with no view model, are ignored. The day chosen here is what AddEvent_Click and
        /// ViewDay_Click act on.
        /// </summary>
        private void DayCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is CalendarDay day && ViewModel != null)
            {
                ViewModel.SelectedDay = day;
            }
        }

        /// <summary>
        /// A right press selects the day exactly as a left press does, so a day command chosen next
        /// targets the day under the pointer rather than an earlier selection.
        /// </summary>
        private void DayCell_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is CalendarDay day && ViewModel != null)
            {
                ViewModel.SelectedDay = day;
            }
        }

        /// <summary>
        /// A left press on an event item selects nothing; marking it handled only stops the routed
        /// press from bubbling, so handlers on ancestor elements do not run for it.
        /// </summary>
        private void EventItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is Event eventItem)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Within this control this is the only place SelectedEvent is set; the edit, outfit, room
        /// and delete handlers all read it.
        /// </summary>
        private void EventItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            OutfitManager.Services.DebugLogger.LogInfo("EventItem_MouseRightButtonDown started");

            if (sender is Border border && border.DataContext is Event eventItem)
            {
                OutfitManager.Services.DebugLogger.LogInfo($"Event found: {eventItem.Name}");
                OutfitManager.Services.DebugLogger.LogInfo($"Event AssignedOutfitId: {eventItem.AssignedOutfitId}");

                if (ViewModel != null)
                {
                    ViewModel.SelectedEvent = eventItem;
                    OutfitManager.Services.DebugLogger.LogInfo($"SelectedEvent set to: {eventItem.Name}");
                }
                else
                {
                    OutfitManager.Services.DebugLogger.LogError("ViewModel is null!");
                }
                // Handled is set only when an event was found, so ancestor right-press handlers do
                // not also run for that press.
                e.Handled = true;
            }
            else
            {
                OutfitManager.Services.DebugLogger.LogWarning("No event found in DataContext");
            }
        }

        private void AddEvent_Click(object sender, RoutedEventArgs e)
        {
            OutfitManager.Services.DebugLogger.LogInfo("CalendarGrid.AddEvent_Click started");

            // A day must have been pressed first; without SelectedDay the click only logs a
            // warning.
            if (ViewModel?.SelectedDay != null)
            {
                OutfitManager.Services.DebugLogger.LogInfo($"Selected day: {ViewModel.SelectedDay.Date}");
                var dialog = new AddEventDialog(ViewModel.SelectedDay.Date);
                // Both a true dialog result and a non-null NewEvent are required; cancelling or
                // closing the dialog creates nothing.
                if (dialog.ShowDialog() == true && dialog.NewEvent != null)
                {
                    OutfitManager.Services.DebugLogger.LogInfo($"Event created in dialog: {dialog.NewEvent.Name}");
                    // Trigger event created event instead of directly adding
                    EventCreated?.Invoke(this, dialog.NewEvent);
                    OutfitManager.Services.DebugLogger.LogInfo("EventCreated event fired");
                    OutfitManager.Services.DebugLogger.LogInfo("EventCreated event fired");
                }
            }
            else
            {
                OutfitManager.Services.DebugLogger.LogWarning("No selected day for AddEvent_Click");
            }
        }

        /// <summary>
        /// Switches to day mode and copies the selected day's date into SelectedDate; with no
        /// SelectedDay nothing changes.
        /// </summary>
        private void ViewDay_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.SelectedDay != null)
            {
                ViewModel.ViewMode = CalendarViewMode.Day;
                ViewModel.SelectedDate = ViewModel.SelectedDay.Date;
            }
        }

        /// <summary>
        /// Declared async void so the click handler can await the database update; ShowDialog is
        /// modal, so nothing is saved until the dialog has closed.
        /// </summary>
        private async void EditEvent_Click(object sender, RoutedEventArgs e)
        {
            OutfitManager.Services.DebugLogger.LogInfo("EditEvent_Click started");
            OutfitManager.Services.DebugLogger.LogInfo($"ViewModel is null: {ViewModel == null}");
            OutfitManager.Services.DebugLogger.LogInfo($"SelectedEvent is null: {ViewModel?.SelectedEvent == null}");

            if (ViewModel?.SelectedEvent != null)
            {
                OutfitManager.Services.DebugLogger.LogInfo($"Editing event: {ViewModel.SelectedEvent.Name}");
                // The dialog receives the SelectedEvent instance itself, and that same instance is
                // what gets saved below, so only changes written into it reach the store.
                var dialog = new EditEventDialog(ViewModel.SelectedEvent);
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        // Get a reference to MainViewModel instance to persist changes via DatabaseService
                        var mainViewModel = MainViewModel;
                        // If the main window's DataContext is not a MainViewModel nothing is
                        // saved, and the UpdateCalendar call below also does nothing because it
                        // goes through the same property.
                        if (mainViewModel != null)
                        {
                            OutfitManager.Services.DebugLogger.LogInfo("Persisting edited event to database...");
                            // With a DatabaseService the event is updated there first; SaveData
                            // runs in both branches, so without one SaveData is the only save
                            // attempt.
                            if (mainViewModel.DatabaseService != null)
                            {
                                await mainViewModel.DatabaseService.UpdateEventAsync(ViewModel.SelectedEvent);
                                OutfitManager.Services.DebugLogger.LogInfo("Edited event saved to database");
                            }
                            else
                            {
                                OutfitManager.Services.DebugLogger.LogWarning("DatabaseService not available, falling back to SaveData");
                            }

                            // Still call SaveData as a fallback/consistency mechanism
                            mainViewModel.SaveData();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed save is logged and shown. The refresh below still runs, so the
                        // edit stays on screen although it was not stored.
                        OutfitManager.Services.DebugLogger.LogError(ex, "Error saving edited event");
                        OutfitManager.Services.ToastNotificationService.Instance.ShowError($"Failed to save event: {ex.Message}");
                    }

                    // Lay out the main view model's events, which hold an occurrence stored by the
                    // dialog, so changes appear immediately
                    MainViewModel?.UpdateCalendar();
                }
            }
            else
            {
                OutfitManager.Services.DebugLogger.LogWarning("Cannot edit event: ViewModel or SelectedEvent is null");
            }
        }

        private void AssignOutfit_Click(object sender, RoutedEventArgs e)
        {
            OutfitManager.Services.DebugLogger.LogInfo("AssignOutfit_Click started");
            OutfitManager.Services.DebugLogger.LogInfo($"ViewModel is null: {ViewModel == null}");
            OutfitManager.Services.DebugLogger.LogInfo($"SelectedEvent is null: {ViewModel?.SelectedEvent == null}");

            if (ViewModel?.SelectedEvent != null)
            {
                OutfitManager.Services.DebugLogger.LogInfo($"Assigning outfit to event: {ViewModel.SelectedEvent.Name}");
                var dialog = new AssignOutfitDialog(ViewModel.SelectedEvent);
                if (dialog.ShowDialog() == true)
                {
                    OutfitManager.Services.DebugLogger.LogInfo("AssignOutfitDialog: Dialog closed with success, saving data");
                    // Save data to persist the outfit assignment
                    var mainViewModel = MainViewModel;
                    // Persistence rests on SaveData alone here: no database call is made, and an
                    // exception from SaveData is not caught in this handler.
                    if (mainViewModel != null)
                    {
                        mainViewModel.SaveData();
                        OutfitManager.Services.DebugLogger.LogInfo("AssignOutfitDialog: Data saved successfully");
                    }

                    // Refresh calendar day outfits from the main view model's events (Updated UI)
                    MainViewModel?.UpdateCalendar();
                }
            }
            else
            {
                OutfitManager.Services.DebugLogger.LogWarning("Cannot assign outfit: ViewModel or SelectedEvent is null");
            }
        }

        /// <summary>
        /// Stores the room the same way AssignOutfit_Click stores the outfit, through SaveData.
        /// </summary>
        private async void AssignRoom_Click(object sender, RoutedEventArgs e)
        {
            // MainViewModel is read once into a local because it supplies the room list, the
            // database save, AllEvents, SaveData and UpdateCalendar; if it or SelectedEvent is
            // missing, the click does nothing and logs nothing.
            var mainViewModel = MainViewModel;
            if (ViewModel?.SelectedEvent != null && mainViewModel != null)
            {
                var selectedEvent = ViewModel.SelectedEvent;
                // ToList hands the dialog its own list of the rooms as they are when the dialog
                // opens.
                var dialog = new AssignRoomDialog(mainViewModel.Rooms.ToList(), selectedEvent);
                if (dialog.ShowDialog() == true)
                {
                    // A virtual occurrence of a recurring event is stored first, as
                    // AssignOutfitDialog does.
                    if (selectedEvent.IsVirtual)
                    {
                        // All of this completes before the room is set, so AssignedRoomId is
                        // changed on the object only after the awaited database save, and the
                        // SaveData call that follows is what records it.
                        new OutfitManager.Services.RecurrenceService().MaterializeInstance(selectedEvent);
                        await mainViewModel.SaveEventToDatabaseAsync(selectedEvent);
                        mainViewModel.AllEvents.Add(selectedEvent);
                    }
                    // A non-virtual event is changed in place with no database call, so its new
                    // room reaches storage only through SaveData.
                    selectedEvent.AssignedRoomId = dialog.SelectedRoomId;
                    mainViewModel.SaveData();
                    mainViewModel.UpdateCalendar();
                }
            }
        }

        /// <summary>
        /// Unlike the edit and assign handlers, this one opens no dialog and calls neither SaveData
        /// nor UpdateCalendar itself; all of that is left to DeleteEvent.
        /// </summary>
        private void DeleteEvent_Click(object sender, RoutedEventArgs e)
        {
            OutfitManager.Services.DebugLogger.LogInfo("DeleteEvent_Click started");
            OutfitManager.Services.DebugLogger.LogInfo($"ViewModel is null: {ViewModel == null}");
            OutfitManager.Services.DebugLogger.LogInfo($"SelectedEvent is null: {ViewModel?.SelectedEvent == null}");

            if (ViewModel?.SelectedEvent != null)
            {
                OutfitManager.Services.DebugLogger.LogInfo($"Deleting event: {ViewModel.SelectedEvent.Name}");
                // The main view model asks for confirmation, deletes from the store and updates
                // the calendar.
                ViewModel.DeleteEvent(ViewModel.SelectedEvent);
            }
            else
            {
                OutfitManager.Services.DebugLogger.LogWarning("Cannot delete event: ViewModel or SelectedEvent is null");
            }
        }
    }
}
