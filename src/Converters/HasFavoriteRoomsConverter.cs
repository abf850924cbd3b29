/*
 * Shows an element only when a bound room collection contains at least one favorite, and returns
 * Collapsed otherwise. HasNoFavoriteRoomsConverter returns the opposite value for every input, so
 * a pair of panels bound to both shows exactly one.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class HasFavoriteRoomsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    // Any stops at the first favorite it finds, so the rest of the list is not
                    // scanned.
                    var hasFavorites = rooms.Any(r => r != null && r.IsFavorite);
                    return hasFavorites ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
