/*
 * Names the most common category in a bound room collection, using the enum value's text. Null
 * entries are ignored. Empty lists, non-room input and exceptions all give None.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class TopRoomCategoryNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    var roomList = rooms.Where(r => r != null).ToList();
                    
                    if (roomList.Count == 0)
                    {
                        return "None";
                    }

                    // Ties go to the category whose first room appears earliest, because grouping
                    // keeps first-seen order and the descending sort is stable. Example: rooms in
                    // categories A, A, B, B give A.
                    var topCategory = roomList
                        .GroupBy(r => r.Category)
                        .OrderByDescending(g => g.Count())
                        .FirstOrDefault();

                    // The list is non-empty at this point, so FirstOrDefault finds a group and the
                    // None fallback only guards against null.
                    return topCategory?.Key.ToString() ?? "None";
                }
                else
                {
                    return "None";
                }
            }
            catch (Exception)
            {
                return "None";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
