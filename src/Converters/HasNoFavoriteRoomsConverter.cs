/*
 * Returns Visible when a bound room collection has no favorites, is not a room collection, or
 * throws while being read, and Collapsed when it has a favorite.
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
    public class HasNoFavoriteRoomsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    var hasFavorites = rooms.Any(r => r != null && r.IsFavorite);
                    return hasFavorites ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // A null or non-room value counts as having no favorites, so the empty-state
                    // panel shows.
                    return Visibility.Visible;
                }
            }
            catch (Exception)
            {
                // Errors also show the empty state, matching the Collapsed result the paired
                // converter gives for errors.
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
