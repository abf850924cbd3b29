/*
 * Supplies the screenshot image of the outfit assigned to an Event, for a multi-binding whose
 * first value is that event. The outfit is looked up through the main window's MainViewModel. Its
 * ScreenshotBase64 text is then decoded into a frozen BitmapImage. Every failure path falls back
 * to a packaged placeholder, which is built fresh on each call.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;
using System.Linq;
using OutfitManager.Models;
using OutfitManager.ViewModels;

namespace OutfitManager.Converters
{
    public class EventToOutfitImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var evt = values[0] as Event;
            if (evt != null)
            {
                if (evt.AssignedOutfitId != null)
                {
                    var viewModel = Application.Current.MainWindow?.DataContext as MainViewModel;

                    if (viewModel != null)
                    {
                        // Candidates come from the view model's GetAllOutfits, and the first one
                        // with a matching Id is used.
                        var allOutfits = viewModel.GetAllOutfits();

                        var outfit = allOutfits.FirstOrDefault(o => o.Id == evt.AssignedOutfitId.Value);

                        if (outfit != null && !string.IsNullOrEmpty(outfit.ScreenshotBase64))
                        {
                            try
                            {
                                // Malformed base64 throws here, and undecodable image bytes throw
                                // in EndInit. Both are caught below and give the placeholder.
                                var bytes = System.Convert.FromBase64String(outfit.ScreenshotBase64);
                                var image = new BitmapImage();

                                image.BeginInit();
                                image.StreamSource = new MemoryStream(bytes);
                                image.EndInit();
                                // Freezing makes the bitmap read-only, so it can be used from any
                                // thread.
                                image.Freeze();

                                return image;
                            }
                            catch
                            {
                                return GetPlaceholderImage();
                            }
                        }
                        else
                        {
                            return GetPlaceholderImage();
                        }
                    }
                }
            }

            return GetPlaceholderImage();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the placeholder from the application's resources through a pack URI. If building
        /// the bitmap throws, it returns null, which leaves the bound image empty.
        /// </summary>
        private BitmapImage GetPlaceholderImage()
        {
            try
            {
                var placeholderUri = new Uri("pack://application:,,,/Assets/placeholder.png");
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = placeholderUri;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
