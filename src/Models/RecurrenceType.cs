namespace OutfitManager.Models;

/// <summary>
/// Recurrence patterns for event adjustments.
/// </summary>
public enum RecurrenceType
{
    /// <summary>
    /// Daily is zero, so an unset recurrence reads as daily.
    /// </summary>
    Daily,
    Weekly,
    BiWeekly,
    Monthly
}
