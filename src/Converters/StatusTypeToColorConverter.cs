/*
 * Maps a StatusType to a Color for status indicators. The result is a Color, not a Brush, so it
 * suits bindings to a Color property such as a SolidColorBrush's Color. Ready and Success share
 * one value, and so do Loading and Info.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using OutfitManager.Services;

namespace OutfitManager.Converters
{
    public class StatusTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is StatusType statusType)
            {
                return statusType switch
                {
                    StatusType.Ready => Color.FromRgb(34, 197, 94),      // Green
                    StatusType.Loading => Color.FromRgb(59, 130, 246),   // Blue
                    StatusType.Success => Color.FromRgb(34, 197, 94),    // Green
                    StatusType.Warning => Color.FromRgb(251, 146, 60),   // Orange
                    StatusType.Error => Color.FromRgb(239, 68, 68),      // Red
                    StatusType.Info => Color.FromRgb(59, 130, 246),      // Blue
                    _ => Color.FromRgb(156, 163, 175)                    // Gray fallback
                };
            }

            // Null or non-StatusType input gets the same gray as an unlisted StatusType.
            return Color.FromRgb(156, 163, 175); // Default gray
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
