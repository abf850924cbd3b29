/*
 * Decodes base64 room image text into a BitmapImage and falls back to placeholder images when the
 * value is missing or cannot be decoded. The fallback tries placeholder_room.png in the Assets
 * folder beside the executable, then placeholder.png in the same folder, and finally null. Nothing
 * is cached, so every call decodes or loads again.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.IO;

namespace OutfitManager.Converters
{
    public class RoomImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string base64String && !string.IsNullOrEmpty(base64String))
            {
                try
                {
                    // Invalid base64 throws here, and bad image bytes throw in EndInit. Both lead
                    // to the room placeholder.
                    var bytes = System.Convert.FromBase64String(base64String);
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = new MemoryStream(bytes);
                    image.EndInit();
                    return image;
                }
                catch (Exception)
                {
                    return GetRoomPlaceholder();
                }
            }
            else
            {
                return GetRoomPlaceholder();
            }
        }
        
        /// <summary>
        /// Checks that the file exists before loading it, so a missing room placeholder drops to
        /// the generic one instead of throwing.
        /// </summary>
        private BitmapImage GetRoomPlaceholder()
        {
            try
            {
                var placeholderPath = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "Assets",
                    "placeholder_room.png"
                );
                
                if (File.Exists(placeholderPath))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(placeholderPath);
                    image.EndInit();
                    return image;
                }
                else
                {
                    return GetDefaultPlaceholder();
                }
            }
            catch (Exception)
            {
                return GetDefaultPlaceholder();
            }
        }
        
        /// <summary>
        /// This method does not check that the file exists first. Only an exception thrown while
        /// building the bitmap gives null, which leaves the bound image empty.
        /// </summary>
        private BitmapImage GetDefaultPlaceholder()
        {
            try
            {
                var placeholderPath = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "Assets",
                    "placeholder.png"
                );
                
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(placeholderPath);
                image.EndInit();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
