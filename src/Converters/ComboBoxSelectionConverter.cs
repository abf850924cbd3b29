using System;
using System.Windows.Data;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    // ==================== CATEGORY SELECTION CONVERTER ====================
    public class ComboBoxSelectionConverter : IValueConverter
    {
        /// <summary>
        /// Shows the enum by its name, for example a value named Tops becomes "Tops"; non-category
        /// values give null.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is OutfitCategory category)
            {
                return category.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads the selected item's Tag, or the name itself as Convert gives it (a SelectedValue
        /// with SelectedValuePath="Tag", or string items), back into a category. A missing, empty
        /// or unparsable tag gives null, so the bound property gets cleared rather than kept.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if ((value is System.Windows.Controls.ComboBoxItem item ? item.Tag : value) is string tag)
            {
                if (string.IsNullOrEmpty(tag)) return null;
                // TryParse is case-sensitive here and also accepts numeric strings.
                if (Enum.TryParse<OutfitCategory>(tag, out var category))
                {
                    return category;
                }
            }
            return null;
        }
    }
}
