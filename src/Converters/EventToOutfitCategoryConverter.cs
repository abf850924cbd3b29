/*
 * Produces a category label for the outfit assigned to an Event, for a multi-binding whose first
 * value is that event. The outfit is found by scanning every avatar's outfits on the MainViewModel
 * that serves as the main window's DataContext, so that window must already be set up. Built-in
 * categories come back as the enum name and custom ones as their stored name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using OutfitManager.Models;
using OutfitManager.ViewModels;

namespace OutfitManager.Converters
{
    public class EventToOutfitCategoryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var evt = values[0] as Event;
            if (evt != null)
            {
                if (evt.AssignedOutfitId != null)
                {
                    // With no main window, or a DataContext that is not a MainViewModel, the
                    // method falls through to the no-outfit text.
                    var viewModel = Application.Current.MainWindow?.DataContext as MainViewModel;

                    if (viewModel != null)
                    {
                        var allOutfits = new List<Outfit>();

                        foreach (var avatar in viewModel.Avatars)
                        {
                            allOutfits.AddRange(avatar.Outfits);
                        }

                        // If two avatars hold outfits with the same Id, the first match wins.
                        var outfit = allOutfits.FirstOrDefault(o => o.Id == evt.AssignedOutfitId.Value);

                        if (outfit != null)
                        {
                            // For built-in categories, return the category value's name
                            if (string.IsNullOrEmpty(outfit.CategoryName))
                            {
                                return outfit.Category.ToString();
                            }
                            // For custom categories, return the custom name
                            return outfit.CategoryName;
                        }
                        else
                        {
                            // An Id that matches no loaded outfit gives this text, which differs
                            // from the text for an event with no Id at all.
                            return "Unknown";
                        }
                    }
                }
            }
            // Reached for non-Event values, a null outfit Id, or a missing view model.
            return "No outfit assigned";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
