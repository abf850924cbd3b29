/*
 * Turns an Event into the name of its assigned outfit by scanning every avatar's outfits on the
 * main window's MainViewModel. Unlike the category converter, it takes a single value and returns
 * null, not a label, when there is nothing to look up.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using OutfitManager.Models;
using OutfitManager.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace OutfitManager.Converters
{
    public class EventToOutfitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var evt = value as Event;
            if (evt != null)
            {
                if (evt.AssignedOutfitId != null)
                {
                    var viewModel = Application.Current.MainWindow?.DataContext as MainViewModel;

                    if (viewModel != null)
                    {
                        var allOutfits = new List<Outfit>();

                        foreach (var avatar in viewModel.Avatars)
                        {
                            allOutfits.AddRange(avatar.Outfits);
                        }

                        var outfit = allOutfits.FirstOrDefault(o => o.Id == evt.AssignedOutfitId.Value);

                        // A matched outfit whose Name is null also shows the not-found text.
                        return outfit?.Name ?? "No outfit found";
                    }
                }
            }
            // Returning null lets the binding fall back to its own empty or TargetNullValue
            // display.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
