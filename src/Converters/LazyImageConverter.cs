/*
 * Converts base64 image text to a BitmapImage using a static cache shared by all instances and
 * keyed by the full base64 string. On a cache miss, Convert starts a background decode and returns
 * a placeholder at once. The decoded bitmap is stored under a lock, so a later Convert for the
 * same string returns it. PreloadImage fills the cache ahead of display and ClearCache empties it,
 * both working on the same dictionary as Convert.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OutfitManager.Converters
{
    public class LazyImageConverter : IValueConverter
    {
        /// <summary>
        /// Keys are whole base64 strings, so each entry holds both the text and the decoded image
        /// until ClearCache. Every read and write goes through a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> _imageCache = new();
        /// <summary>
        /// Built once during type initialization and returned for every miss by every instance.
        /// </summary>
        private static readonly BitmapImage _placeholderImage = LoadPlaceholderImage();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string base64String && !string.IsNullOrEmpty(base64String))
            {
                // Check if image is already cached; background loads write under the same lock
                lock (_imageCache)
                {
                    // A hit returns the same frozen bitmap to every caller.
                    if (_imageCache.TryGetValue(base64String, out BitmapImage cachedImage))
                    {
                        return cachedImage;
                    }
                }

                // Load image asynchronously
                _ = Task.Run(() => LoadImageAsync(base64String));

                // Return placeholder image initially
                return _placeholderImage;
            }

            // Null, empty or non-string values get the placeholder without starting any load.
            return _placeholderImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs synchronously on the pool thread started by Task.Run and returns an already
        /// completed Task. Decode failures are swallowed and nothing is cached for them, so the
        /// same bad string starts a new load on every Convert call.
        /// </summary>
        private static Task LoadImageAsync(string base64String)
        {
            try
            {
                var bytes = System.Convert.FromBase64String(base64String);
                var image = new BitmapImage();

                using (var stream = new MemoryStream(bytes))
                {
                    image.BeginInit();
                    // OnLoad reads all pixels during EndInit, which is why the stream can be
                    // disposed when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // Freezing is required because the bitmap is created on a pool thread but used
                    // by bindings on the UI thread.
                    image.Freeze();
                }

                lock (_imageCache)
                {
                    // The indexer is used rather than Add, so two loads of the same string
                    // overwrite each other instead of throwing on a duplicate key.
                    _imageCache[base64String] = image;
                }

                return Task.CompletedTask;
            }
            catch (Exception)
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Runs during static initialization. Any failure reading placeholder_loading.png from the
        /// Assets folder beside the executable falls back to the built-in image.
        /// </summary>
        private static BitmapImage LoadPlaceholderImage()
        {
            try
            {
                // Try to load a placeholder image from disk
                var placeholderPath = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory,
                    "Assets",
                    "placeholder_loading.png"
                );

                // A missing file skips straight to the fallback without throwing.
                if (File.Exists(placeholderPath))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(placeholderPath);
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
            }

            // Fallback: Create a simple placeholder
            return CreateFallbackPlaceholder();
        }

        /// <summary>
        /// Decodes an embedded base64 PNG, so a placeholder exists even without any asset file.
        /// </summary>
        private static BitmapImage CreateFallbackPlaceholder()
        {
            // Create a simple 1x1 transparent PNG as fallback
            var image = new BitmapImage();

            // Base64 encoded 1x1 transparent PNG
            var base64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
            var bytes = System.Convert.FromBase64String(base64);

            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            // Freeze can run after the stream is disposed because OnLoad already copied the pixel
            // data during EndInit.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Bitmaps already handed to bindings stay in use there. Only later Convert calls miss the
        /// cache and reload.
        /// </summary>
        public static void ClearCache()
        {
            lock (_imageCache)
            {
                _imageCache.Clear();
            }
        }
        
        public static void PreloadImage(string base64String)
        {
            if (!string.IsNullOrEmpty(base64String))
            {
                // Checked under the lock background loads write under; a load that finishes just
                // after the check can at most be repeated.
                lock (_imageCache)
                {
                    if (_imageCache.ContainsKey(base64String)) return;
                }
                // The load starts outside the lock, so decoding never blocks Convert callers.
                _ = Task.Run(() => LoadImageAsync(base64String));
            }
        }
    }
}
