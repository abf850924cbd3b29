/*
 * Filters a bound room collection down to its favorites, newest first and capped at six. Non-room
 * values, null entries and any exception during enumeration all give an empty list rather than an
 * error.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class FavoriteRoomsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    // Example: ten favorites dated over ten days give the six most recent. ToList
                    // takes a snapshot, so later changes to the collection only appear if the
                    // binding runs again.
                    return rooms
                        .Where(r => r != null && r.IsFavorite)
                        .OrderByDescending(r => r.DateAdded)
                        .Take(6) // Show max 6 favorites
                        .ToList();
                }
                else
                {
                    return new List<Room>();
                }
            }
            catch (Exception)
            {
                return new List<Room>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
