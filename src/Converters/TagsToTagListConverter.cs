/*
 * Turns a tag string into a list of at most three parsed Tag objects for display, using
 * TagManager.ParseTags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using OutfitManager.Models;
using OutfitManager.Services;

namespace OutfitManager.Converters
{
    public class TagsToTagListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string tagsString)
            {
                // Take(3) keeps only the first three tags, in the order ParseTags returns them.
                return TagManager.ParseTags(tagsString).Take(3).ToList();
            }
            // Null or non-string input yields an empty list rather than null.
            return new List<Tag>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
