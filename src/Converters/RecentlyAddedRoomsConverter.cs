/*
 * Picks the eight most recently added rooms from a bound room collection, skipping null entries.
 * Any other input, or an exception while sorting, gives an empty list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class RecentlyAddedRoomsConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    // Example: with 20 rooms, the eight with the latest DateAdded come back,
                    // newest first, and with 3 rooms all three come back. OrderByDescending is
                    // stable, so rooms with equal dates keep their source order.
                    return rooms
                        .Where(r => r != null)
                        .OrderByDescending(r => r.DateAdded).Take(8)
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
