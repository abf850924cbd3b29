/*
 * Combines several bound values into one WPF visibility: Visible only when every value is a
 * boolean true, otherwise Collapsed; converting back is not supported.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OutfitManager.Converters
{
    public class AndToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null or empty array yields Collapsed, because All over an empty array would return
            // true and show the element.
            if (values == null || values.Length == 0)
                return Visibility.Collapsed;

            // Return Visible only if ALL values are true
            bool allTrue = values.All(v => v is bool b && b);
            // Non-boolean entries count as false, so a value of {true, null} gives Collapsed.
            return allTrue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
