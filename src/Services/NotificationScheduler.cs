using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using OutfitManager.Models;
using OutfitManager.ViewModels;

namespace OutfitManager.Services;

/// <summary>
/// Scheduler that periodically checks for upcoming events and triggers notifications.
/// </summary>
public class NotificationScheduler
{
    private readonly DispatcherTimer _timer;
    private readonly NotificationService _notificationService;
    private readonly SettingsService _settingsService;
    /// <summary>
    /// Series (or event) id and start of each reminder sent.
    /// </summary>
    private readonly HashSet<(Guid, DateTime)> _sentNotifications = new HashSet<(Guid, DateTime)>();

    public NotificationScheduler(NotificationService notificationService, SettingsService settingsService)
    {
        _notificationService = notificationService;
        _settingsService = settingsService;
        
        // A DispatcherTimer ticks on the thread that created it, so MainWindow and the view model
        // are read there without marshaling.
        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(1)
        };
        _timer.Tick += Timer_Tick;

        // Subscribe to notification clicked event
        _notificationService.NotificationClicked += NotificationService_NotificationClicked;
    }

    /// <summary>
    /// Starts the notification scheduler.
    /// </summary>
    public void Start()
    {
        _timer.Start();
    }

    /// <summary>
    /// Stops the notification scheduler.
    /// </summary>
    public void Stop()
    {
        _timer.Stop();
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        try
        {
            // Load settings
            var settings = _settingsService.LoadSettings();
            // Settings are reloaded on every tick, so turning notifications off or changing the
            // lead time takes effect within a minute.
            if (!settings.EnableNotifications)
                return;

            // Get all events from the view model
            List<Event> events = new List<Event>();
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow is System.Windows.FrameworkElement fe && fe.DataContext is MainViewModel viewModel)
            {
                events = viewModel.AllEvents.ToList();
            }
            
            if (events == null || events.Count == 0)
                return;

            // NotificationTiming is read as a number of minutes.
            foreach (var (evt, timeUntilEvent) in GetDueReminders(events, DateTime.Now, (int)settings.NotificationTiming, _sentNotifications))
            {
                _notificationService.ShowEventReminder(evt, timeUntilEvent, settings.EnableNotificationSounds);
            }
        }
        catch (Exception)
        {
            // Ignore errors in scheduler
        }
    }

    /// <summary>
    /// The events to remind of now: the stored ones and the occurrences of recurring events that
    /// fall in the reminder window, expanded as the calendar does. Each is reminded once; a virtual
    /// occurrence gets a new id each time it is generated, so what was sent is remembered by series
    /// and start in sentNotifications, and forgotten once the event has started.
    /// </summary>
    public static List<(Event Event, TimeSpan TimeUntil)> GetDueReminders(List<Event> events, DateTime now, int notificationTimingValue, HashSet<(Guid, DateTime)> sentNotifications)
    {
        var due = new List<(Event Event, TimeSpan TimeUntil)>();
        var occurrences = new RecurrenceService().GenerateEventsForRange(events, now.Date, now.AddMinutes(notificationTimingValue).Date);
        foreach (var evt in occurrences)
        {
            var sentKey = (evt.ParentRecurringEventId ?? evt.Id, evt.EventDate.Date.Add(evt.StartTime ?? TimeSpan.Zero));
            // All-day events, and events without a start time, never trigger a reminder here.
            if (evt.IsAllDay)
                continue;

            // Calculate event start time
            DateTime? eventStartTime = null;
            if (evt.StartTime.HasValue)
            {
                eventStartTime = evt.EventDate.Date.Add(evt.StartTime.Value);
            }

            if (eventStartTime == null)
                continue;

            var timeUntilEvent = eventStartTime.Value - now;
            var notificationTiming = TimeSpan.FromMinutes(notificationTimingValue);
            // Fires in a 5-minute window ending at the lead time. With a 30-minute lead, it
            // fires only while 25 < time left <= 30. The 1-minute tick gives up to five
            // chances inside that window.
            if (timeUntilEvent <= notificationTiming && timeUntilEvent > notificationTiming.Subtract(TimeSpan.FromMinutes(5)))
            {
                // The set keeps each event to one reminder even though several ticks fall
                // inside the window.
                if (!sentNotifications.Contains(sentKey))
                {
                    due.Add((evt, timeUntilEvent));
                    sentNotifications.Add(sentKey);
                }
            }
            else if (timeUntilEvent <= TimeSpan.Zero)
            {
                sentNotifications.Remove(sentKey);
            }
        }
        return due;
    }

    // Handle notification clicked 
    private void NotificationService_NotificationClicked(Event evt)
    {
        // Forward to external subscribers if any
        NotificationClicked?.Invoke(evt);
    }

    /// <summary>
    /// Event raised when a notification is clicked.
    /// </summary>
    public event Action<Event>? NotificationClicked;
}
