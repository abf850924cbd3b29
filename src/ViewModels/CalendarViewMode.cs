using System.Runtime.CompilerServices;

namespace OutfitManager.ViewModels;

/// <summary>
/// Calendar view mode.
/// </summary>
public enum CalendarViewMode
{
    /// <summary>
    /// Month is zero and the default for an unset view mode.
    /// </summary>
    Month,
    Week,
    Day
}
