/*
 * Turns a Tag or a TagCategory into a SolidColorBrush for bindings, and any other value into a
 * gray brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class TagToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Tag tag)
            {
                // The tag's own Color string is parsed with ColorConverter, so it has to be a form
                // WPF accepts, such as a hex code or a named color.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(tag.Color));
            }
            else if (value is TagCategory category)
            {
                // Default colors for categories
                var color = category switch
                {
                    TagCategory.Color => "#ec4899",
                    TagCategory.Style => "#8b5cf6",
                    TagCategory.Occasion => "#06b6d4",
                    TagCategory.Custom => "#10b981",
                    _ => "#6b7280"
                };
                // Any category value not listed above maps to a neutral gray hex.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }

            return new SolidColorBrush(Colors.Gray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; a binding that writes back would reach this
            // throw.
            throw new NotImplementedException();
        }
    }
}
