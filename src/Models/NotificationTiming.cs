using System.ComponentModel;

namespace OutfitManager.Models;

/// <summary>
/// Available notification timing options for event reminders.
/// Values are in minutes before the event.
/// </summary>
public enum NotificationTiming
{
    /// <summary>One hour before the event.</summary>
    [Description("1 hour before")]
    OneHour = 60,

    /// <summary>Thirty minutes before the event.</summary>
    [Description("30 minutes before")]
    ThirtyMinutes = 30,

    /// <summary>Fifteen minutes before the event.</summary>
    [Description("15 minutes before")]
    FifteenMinutes = 15
}
