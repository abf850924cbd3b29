/*
 * Builds per-category counts and shares for a bound room collection, returning up to ten
 * RoomCategoryStat rows ordered by count. Null rooms are dropped before counting, so percentages
 * are shares of the non-null rooms only. Invalid input, an empty list or any exception returns an
 * empty list.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    public class RoomCategoryStatsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is IEnumerable<Room> rooms && rooms != null)
                {
                    var roomList = rooms.Where(r => r != null).ToList();
                    var totalRooms = roomList.Count;

                    // Returning early also keeps the percentage calculation from dividing by a
                    // zero total.
                    if (totalRooms == 0)
                    {
                        return new List<RoomCategoryStat>();
                    }

                    // Example: 4 rooms, 3 in one category and 1 in another, give counts 3 and 1
                    // with percentages 75 and 25. Shares are computed before the top-ten cut, so
                    // with more than ten categories the rows shown add up to less than 100.
                    var categoryStats = roomList
                        .GroupBy(r => r.Category)
                        .Select(g => new RoomCategoryStat
                        {
                            CategoryName = g.Key.ToString(),
                            Count = g.Count(),
                            Percentage = (double)g.Count() / totalRooms * 100
                        })
                        .OrderByDescending(cs => cs.Count)
                        .Take(10) // Top 10 most popular categories
                        .ToList();

                    return categoryStats;
                }
                else
                {
                    return new List<RoomCategoryStat>();
                }
            }
            catch (Exception)
            {
                return new List<RoomCategoryStat>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Row type for the category statistics. Percentage is on a 0 to 100 scale, not 0 to 1.
    /// </summary>
    public class RoomCategoryStat
    {
        public string CategoryName { get; set; } = string.Empty;
        public int Count { get; set; }
        public double Percentage { get; set; }
    }
}
