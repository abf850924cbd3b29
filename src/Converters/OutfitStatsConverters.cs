/*
 * One-way converters that turn a collection of Outfit into dashboard values: a top-rated list, a
 * recent list, per-category counts and shares, the most common category name and the number of
 * categories. Categories are keyed by CategoryName when it is non-empty and by the Category enum
 * name otherwise; this rule is repeated in four places, so changing one means changing all.
 * CategoryCountConverter keeps one static count for five seconds, taking it from the database
 * first, then from every avatar in the main window's MainViewModel, then from the bound value;
 * InvalidateCache resets it. Each ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Data;
using System.Windows.Input;
using OutfitManager.Models;

namespace OutfitManager.Converters
{
    // Converters for TopRated and RecentlyAdded
    public class TopRatedOutfitsConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IEnumerable<Outfit> outfits)
            {
                // Outfits with a Rating of 0 or below are left out, ties on Rating put the higher
                // Name first, and at most 6 are returned as a new list.
                return outfits
                    .Where(o => o.Rating > 0)
                    .OrderByDescending(o => o.Rating)
                    .ThenByDescending(o => o.Name)
                    .Take(6)
                    .ToList();
            }
            // A non-collection value gives an empty list, so an items control shows nothing rather
            // than receiving null.
            return new List<Outfit>();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class RecentlyAddedOutfitsConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IEnumerable<Outfit> outfits)
            {
                // OrderByDescending is stable, so outfits with equal DateAdded keep their source
                // order before the first 8 are taken.
                return outfits
                    .OrderByDescending(o => o.DateAdded)
                    .Take(8)
                    .ToList();
            }
            return new List<Outfit>();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CategoryStatsConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
        if (value is IEnumerable<Outfit> outfits)
        {
            // Count() enumerates the source once and GroupBy enumerates it again; with no outfits
            // the method returns at once.
            var totalOutfits = outfits.Count();
            if (totalOutfits == 0)
            {
                return new List<CategoryStat>();
            }

            // Percentage is each group's share of all outfits, so 3 of 12 gives 25.0; after
            // Take(10) the shares shown can add up to less than 100.
            return outfits
                .GroupBy(o => string.IsNullOrEmpty(o.CategoryName) ? o.Category.ToString() : o.CategoryName)
                .Select(g => new CategoryStat
                {
                    CategoryName = g.Key,
                    Count = g.Count(),
                    Percentage = (double)g.Count() / totalOutfits * 100
                })
                .OrderByDescending(cs => cs.Count)
                .Take(10)  // Limit to top 10 categories
                .ToList();
        }
        return new List<CategoryStat>();
    }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CategoryStat
    {
        public string CategoryName { get; set; } = string.Empty;
        public int Count { get; set; }
        public double Percentage { get; set; }
    }

    // Converter for TopCategoryName
    public class TopCategoryNameConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IEnumerable<Outfit> outfits)
            {
                // Groups come out in order of first appearance and the sort is stable, so among
                // equally large categories the one seen first wins; no outfits give null and then
                // "Unknown".
                var topCategory = outfits
                    .GroupBy(o => string.IsNullOrEmpty(o.CategoryName) ? o.Category.ToString() : o.CategoryName)
                    .OrderByDescending(g => g.Count())
                    .FirstOrDefault();
                
                return topCategory?.Key ?? "Unknown";
            }
            return "Unknown";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    // Converter for CategoryCount
    public class CategoryCountConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every instance and binding shares one cached count; within the five-second
        /// window any binding gets it, whatever its own bound value is.
        /// </summary>
        private static int? _cachedCategoryCount = null;
        private static DateTime _lastCacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheTimeout = TimeSpan.FromSeconds(5);

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Use cached value if still valid
            if (_cachedCategoryCount.HasValue && 
                DateTime.Now - _lastCacheTime < CacheTimeout)
            {
                return _cachedCategoryCount.Value;
            }

            // First try to get from database
            try
            {
                // A new DatabaseService is created on each cache miss, and Result blocks the
                // calling thread until the query ends; running the query inside Task.Run keeps its
                // continuation off that thread, and a failure arrives as an exception caught
                // below.
                var databaseService = new Services.DatabaseService();
                var categories = System.Threading.Tasks.Task.Run(async () => 
                    await databaseService.GetAllCategoriesAsync()).Result;
                
                // Count the stored categories directly without filtering
                if (categories != null && categories.Any())
                {
                    // Only a non-empty category list is cached; null or empty falls through to
                    // counting outfits.
                    _cachedCategoryCount = categories.Count;
                	_lastCacheTime = DateTime.Now;
                	return _cachedCategoryCount.Value;
                }
            }
            catch (Exception)
            {
                // Database error - fall through to outfit-based counting
            }
            
            // Fallback: Get from MainViewModel
            var mainViewModel = System.Windows.Application.Current.MainWindow?.DataContext as OutfitManager.ViewModels.MainViewModel;
            
            // When the main window's DataContext is a MainViewModel, outfits from all avatars are
            // counted and the bound value is not used.
            if (mainViewModel != null)
            {
                var allOutfits = new List<Outfit>();
                foreach (var avatar in mainViewModel.Avatars)
                {
                    allOutfits.AddRange(avatar.Outfits);
                }

                // Null outfits are skipped and Distinct compares keys case-sensitively, so
                // "Casual", "casual" and an empty name with Category Formal count as 3.
                var distinctCategories = allOutfits
                    .Where(o => o != null)
                    .Select(o => string.IsNullOrEmpty(o.CategoryName) ? o.Category.ToString() : o.CategoryName)
                    .Distinct()
                    .Count();
                
                _cachedCategoryCount = distinctCategories;
                _lastCacheTime = DateTime.Now;
                return distinctCategories;
            }
            
            if (value is IEnumerable<Outfit> outfits)
            {
                var distinctCategories = outfits
                    .Where(o => o != null)
                    .Select(o => string.IsNullOrEmpty(o.CategoryName) ? o.Category.ToString() : o.CategoryName)
                    .Distinct()
                    .Count();
                    
                _cachedCategoryCount = distinctCategories;
	            _lastCacheTime = DateTime.Now;
	            return distinctCategories;
            }

            // This result is not cached, so the next call tries the database again.
            return 0;
	    }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        
        // Method to invalidate cache when needed
        public static void InvalidateCache()
        {
            // Only the fields are reset; bindings already shown keep their value until WPF
            // evaluates them again.
            _cachedCategoryCount = null;
            _lastCacheTime = DateTime.MinValue;
        }
    }
}
