/*
 * Keeps a calendar's month, week and day views in sync with one anchor date and a stored list of
 * events. Each change to CurrentMonth, ViewMode or SelectedDate reloads the current view: the
 * stored events are expanded into dated instances for the visible range by RecurrenceService, and
 * AllEvents is refilled. In month and week mode the results go into CalendarWeek rows. In day mode
 * they are split into all-day entries and timed entries with pixel positions. UpdateEvents
 * replaces the stored events, and navigation methods only move the anchor date.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.ViewModels
{
    public class CalendarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Despite its name, this is the anchor date for every view mode: the month shown in month
        /// mode, a day inside the shown week in week mode, and the exact day shown in day mode.
        /// </summary>
        private DateTime _currentMonth;
        private CalendarViewMode _viewMode;
        private CalendarDay _selectedDay;
        private Event _selectedEvent;
        private RecurrenceService _recurrenceService;
        private ObservableCollection<CalendarWeek> _weeks = new ObservableCollection<CalendarWeek>();
        private DateTime _selectedDate = DateTime.Today;

        /// <summary>
        /// The events as last passed to UpdateEvents, before recurrence expansion. AllEvents is
        /// rebuilt from this list on every load.
        /// </summary>
        private List<Event> _allDbEvents = new List<Event>();
        public ObservableCollection<Event> AllEvents { get; set; } = new ObservableCollection<Event>();

        public DateTime CurrentMonth
        {
            get => _currentMonth;
            // Setting the anchor always rebuilds the view, even when the value is unchanged.
            // CurrentMonthYear is raised too because its text comes from this date.
            set
            {
                _currentMonth = value;
                OnPropertyChanged(nameof(CurrentMonth));
                OnPropertyChanged(nameof(CurrentMonthYear));
                LoadCurrentView();
            }
        }

        public string CurrentMonthYear
        {
            get
            {
                // In day mode the header shows the full date, because the anchor names a single
                // day there. Other modes show only month and year.
                if (ViewMode == CalendarViewMode.Day)
                    return CurrentMonth.ToString("dddd, dd. MMMM yyyy");
                return CurrentMonth.ToString("MMMM yyyy");
            }
        }

        public ObservableCollection<CalendarWeek> Weeks
        {
            get => _weeks;
            set
            {
                _weeks = value;
                OnPropertyChanged(nameof(Weeks));
            }
        }

        public CalendarViewMode ViewMode
        {
            get => _viewMode;
            // The header text depends on the mode, so it is raised here as well, and the view is
            // rebuilt in the new mode from the same anchor date.
            set
            {
                _viewMode = value;
                OnPropertyChanged(nameof(ViewMode));
                OnPropertyChanged(nameof(CurrentMonthYear));
                LoadCurrentView();
            }
        }

        public CalendarDay SelectedDay
        {
            get => _selectedDay;
            set
            {
                _selectedDay = value;
                OnPropertyChanged(nameof(SelectedDay));
            }
        }

        public Event SelectedEvent
        {
            get => _selectedEvent;
            set
            {
                _selectedEvent = value;
                OnPropertyChanged(nameof(SelectedEvent));
            }
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
                // Going through the CurrentMonth setter rather than the field is what triggers
                // LoadCurrentView.
                CurrentMonth = value; // Also update current month/week view accordingly
            }
        }

        /// <summary>
        /// This is computed, so LoadDay raises its change by hand after refilling AllDayEvents.
        /// </summary>
        public bool HasAllDayEvents => AllDayEvents.Count > 0;

        public ObservableCollection<string> Hours { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<Event> AllDayEvents { get; set; } = new ObservableCollection<Event>();
        public ObservableCollection<TimelineEvent> TimedEvents { get; set; } = new ObservableCollection<TimelineEvent>();

        public CalendarViewModel()
        {
            _recurrenceService = new RecurrenceService();
            GenerateHours();
            // Setting the property already runs LoadCurrentView once, before the explicit call
            // below.
            CurrentMonth = DateTime.Today;
            LoadCurrentView();
        }

        private void GenerateHours()
        {
            // Builds 24 labels from "00:00" to "23:00", one per hour row of the day timeline.
            for (int i = 0; i < 24; i++)
            {
                Hours.Add($"{i:00}:00");
            }
        }

        public void LoadCurrentView()
        {
            
            // The count logged here is from the previous load, because AllEvents is refilled later
            // inside the mode-specific loader.
            DebugLogger.LogInfo($"LoadCurrentView called with ViewMode: {ViewMode}, AllEvents count: {AllEvents.Count}");

            switch (ViewMode)
            {
                case CalendarViewMode.Month:
                    LoadMonth();
                    break;
                case CalendarViewMode.Week:
                    LoadWeek();
                    break;
                case CalendarViewMode.Day:
                    LoadDay();
                    break;
            }

            DebugLogger.LogInfo($"LoadCurrentView completed. Weeks count: {Weeks.Count}");
        }

        private void LoadMonth()
        {
            DebugLogger.LogInfo("LoadMonth started");
            Weeks.Clear();
            var firstDayOfMonth = new DateTime(CurrentMonth.Year, CurrentMonth.Month, 1);

            // DayOfWeek counts Sunday as 0, so this steps back to the Sunday on or before the 1st.
            // Example: if the 1st is a Wednesday (3), the grid starts 3 days earlier.
            var firstDayOfWeek = firstDayOfMonth.AddDays(-(int)firstDayOfMonth.DayOfWeek);
            // Six rows of seven days always covers a whole month, even one that starts on a
            // Saturday and spans six calendar weeks.
            var rangeEnd = firstDayOfWeek.AddDays(42); // 6 weeks

            // Generate properly expanded recurring events for the entire range (including extras for overflow)
            var eventsInRange = _recurrenceService.GenerateEventsForRange(_allDbEvents, firstDayOfWeek, rangeEnd);
            DebugLogger.LogInfo($"Generated {eventsInRange.Count} events for range (including virtual instances)");

            // Update AllEvents property with the generated events for consistency
            AllEvents.Clear();
            foreach (var evt in eventsInRange)
            {
                AllEvents.Add(evt);
            }

            for (int week = 0; week < 6; week++)
            {
                var calendarWeek = new CalendarWeek(firstDayOfWeek.AddDays(week * 7));

                foreach (var day in calendarWeek.Days)
                {
                    // Only the month number is compared, so days from the neighbouring months in
                    // the grid are marked as outside the month.
                    day.IsCurrentMonth = day.Date.Month == CurrentMonth.Month;
                }

                // Pass the expanded events to the calendar week
                DebugLogger.LogInfo($"Updating events for week {week + 1} with {eventsInRange.Count} events");
                // Each week gets its own copy of the full range's list, not just the events for
                // its own seven days.
                calendarWeek.UpdateEvents(new ObservableCollection<Event>(eventsInRange));
                Weeks.Add(calendarWeek);
            }
            DebugLogger.LogInfo($"LoadMonth completed with {Weeks.Count} weeks");
        }

        private void LoadWeek()
        {
            Weeks.Clear();
            // Like LoadMonth, this steps back to the Sunday on or before the anchor date, so
            // NextWeek and PreviousWeek stay aligned to Sunday-based weeks.
            var firstDayOfWeek = CurrentMonth.AddDays(-(int)CurrentMonth.DayOfWeek);
            var rangeEnd = firstDayOfWeek.AddDays(7); // One week

            // Generate properly expanded recurring events for the current week
            var eventsInRange = _recurrenceService.GenerateEventsForRange(_allDbEvents, firstDayOfWeek, rangeEnd);

            // Update AllEvents property with the generated events for consistency
            AllEvents.Clear();
            foreach (var evt in eventsInRange)
            {
                AllEvents.Add(evt);
            }

            var weekOfDays = new CalendarWeek(firstDayOfWeek);
            foreach (var day in weekOfDays.Days)
            {
                day.IsCurrentMonth = day.Date.Month == CurrentMonth.Month;
            }

            // Pass the expanded events to the calendar week
            weekOfDays.UpdateEvents(new ObservableCollection<Event>(eventsInRange));
            Weeks.Add(weekOfDays);
        }

        private void LoadDay()
        {
            // Weeks is emptied so no grid from month or week mode stays visible in day mode.
            Weeks.Clear();
            AllDayEvents.Clear();
            TimedEvents.Clear();

            // Generate properly expanded recurring events for the specific day
            var eventsForDay = _recurrenceService.GenerateEventsForRange(_allDbEvents, CurrentMonth.Date, CurrentMonth.Date);

            foreach (Event ev in eventsForDay)
            {
                if (ev.IsAllDay)
                {
                    AllDayEvents.Add(ev);
                }
                else if (ev.StartTime.HasValue)
                {
                    // The timeline uses one pixel per minute from midnight. Example: a start of
                    // 09:30 gives a top of 570.
                    double topPixels = ev.StartTime.Value.TotalMinutes;
                    // Events with no end time get a height of one hour. Example: 09:30 to 09:45
                    // gives 15, which the next line raises to 30 so short events stay visible.
                    double heightPixels = ev.EndTime.HasValue ? (ev.EndTime.Value - ev.StartTime.Value).TotalMinutes : 60;
                    var height = Math.Max(30, heightPixels);

                    // Events that are not all-day and have no start time are not placed on the
                    // timeline, though they still appear in AllEvents below.
                    TimedEvents.Add(new TimelineEvent(ev, topPixels, height));
                }
            }

            OnPropertyChanged(nameof(HasAllDayEvents));

            // Update AllEvents property with the generated events for consistency
            AllEvents.Clear();
            foreach (var evt in eventsForDay)
            {
                AllEvents.Add(evt);
            }
        }

        public void NextMonth()
        {
            // AddMonths clamps the day to the end of the target month. For example, 31 January
            // becomes 28 or 29 February, and that day becomes the anchor from then on.
            CurrentMonth = CurrentMonth.AddMonths(1);
        }

        public void PreviousMonth()
        {
            CurrentMonth = CurrentMonth.AddMonths(-1);
        }

        public void NextWeek()
        {
            CurrentMonth = CurrentMonth.AddDays(7);
        }

        public void PreviousWeek()
        {
            CurrentMonth = CurrentMonth.AddDays(-7);
        }

        public void NextDay()
        {
            CurrentMonth = CurrentMonth.AddDays(1);
        }

        public void PreviousDay()
        {
            CurrentMonth = CurrentMonth.AddDays(-1);
        }

        public void GoToToday()
        {
            CurrentMonth = DateTime.Today;
        }

        public void UpdateEvents(ObservableCollection<Event> events)
        {
            DebugLogger.LogInfo($"CalendarViewModel.UpdateEvents called with {events.Count} events");
            // The list is copied, so later changes to the caller's collection have no effect here
            // until UpdateEvents is called again.
            _allDbEvents = new List<Event>(events); // Store incoming DB events for expansion
            DebugLogger.LogInfo($"CalendarViewModel stored {_allDbEvents.Count} DB events");
            LoadCurrentView();
            DebugLogger.LogInfo("CalendarViewModel.LoadCurrentView completed");
        }

        public void RefreshEvents()
        {
            LoadCurrentView();
        }

        public void RefreshCalendar()
        {
            
            DebugLogger.LogInfo("RefreshCalendar: Starting calendar refresh");
            LoadCurrentView();
            DebugLogger.LogInfo("RefreshCalendar: Calendar refresh completed");
        }

        /// <summary>
        /// AllEvents is only the expansion that LoadCurrentView rebuilds, so the event is deleted
        /// where the stored events are kept, which then updates this calendar.
        /// </summary>
        public void DeleteEvent(Event eventToDelete)
        {
            // If there is no application, no main window, or a data context that is not a
            // MainViewModel, nothing is deleted and no error is raised.
            var mainViewModel = System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel;
            mainViewModel?.DeleteEventCommand.Execute(eventToDelete);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler into a null-conditional call means that having no subscribers
            // does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
