/*
 * Turns a DateTime into an "Added: …" label relative to the local clock, taking the first bucket
 * that matches: today, yesterday, days, weeks, months, then a plain date. Any value that is not a
 * DateTime gives "Added: Unknown", and ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OutfitManager.Converters
{
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            if (value is DateTime dateTime)
            {
                // Format as "Added: Today", "Added: Yesterday", "Added: 3 days ago" or "Added: 01/15/2025"
                var now = DateTime.Now;
                var daysAgo = now - dateTime;

                // Calendar dates are compared, not elapsed time, so an item added at 23:59 and
                // viewed at 00:01 reads "Yesterday".
                if (dateTime.Date == now.Date)
                {
                    return $"Added: Today";
                }
                else if (dateTime.Date == now.Date.AddDays(-1))
                {
                    return $"Added: Yesterday";
                }
                else if (daysAgo.TotalDays < 7)
                {
                    // The cast truncates, so 2 days 20 hours gives "2 days ago", and 1.5 days
                    // gives "1 day ago".
                    var days = (int)daysAgo.TotalDays;
                    return $"Added: {days} day{(days == 1 ? "" : "s")} ago";
                }
                else if (daysAgo.TotalDays < 30)
                {
                    // Reached only for 7 to under 30 days, giving 1 to 4 weeks; 29 days gives 4.
                    var weeks = (int)(daysAgo.TotalDays / 7);
                    return $"Added: {weeks} week{(weeks == 1 ? "" : "s")} ago";
                }
                else if (daysAgo.TotalDays < 365)
                {
                    // 30 to under 365 days divided by 30 gives 1 to 12 months; 364 days gives 12.
                    var months = (int)(daysAgo.TotalDays / 30);
                    return $"Added: {months} month{(months == 1 ? "" : "s")} ago";
                }
                else
                {
                    return $"Added: {dateTime:MM/dd/yyyy}";
                }
            }
            return "Added: Unknown";
        }

        public object ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            throw new NotImplementedException();
        }
    }
}
