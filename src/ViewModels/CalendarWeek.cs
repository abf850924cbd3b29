using System.Collections.ObjectModel;
using OutfitManager.Models;

namespace OutfitManager.ViewModels
{
    /// <summary>
    /// One cell of the calendar grid: a date and the events that fall on it.
    /// </summary>
    public class CalendarDay
    {
        public CalendarDay(DateTime date)
        {
            Date = date.Date;
        }

        public DateTime Date { get; }
        public bool IsCurrentMonth { get; set; }
        public bool IsToday => Date == DateTime.Today;
        public ObservableCollection<Event> Events { get; } = new ObservableCollection<Event>();
    }

    /// <summary>
    /// One row of the calendar grid: seven days from the given first day.
    /// </summary>
    public class CalendarWeek
    {
        public CalendarWeek(DateTime firstDay)
        {
            for (int i = 0; i < 7; i++)
            {
                Days.Add(new CalendarDay(firstDay.AddDays(i)));
            }
        }

        public ObservableCollection<CalendarDay> Days { get; } = new ObservableCollection<CalendarDay>();

        /// <summary>
        /// Picks each day's events out of the range it is given, replacing what the day held.
        /// </summary>
        public void UpdateEvents(ObservableCollection<Event> events)
        {
            foreach (var day in Days)
            {
                day.Events.Clear();
                foreach (var evt in events.Where(e => e.EventDate.Date == day.Date).OrderBy(e => e.StartTime ?? TimeSpan.Zero))
                {
                    day.Events.Add(evt);
                }
            }
        }
    }
}
