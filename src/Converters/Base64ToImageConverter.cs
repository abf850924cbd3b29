using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

namespace OutfitManager.Converters
{
    /// <summary>
    /// Turns a base64 image string into a frozen BitmapImage for binding. Null, empty, undecodable
    /// or unreadable input yields a placeholder, never an exception.
    /// </summary>
    public class Base64ToImageConverter : IValueConverter
    {
        // Bounded cache of decoded images so that base64 decoding is not
        // repeated every time a gallery item is recycled.
        private static readonly Dictionary<string, BitmapImage> _imageCache = new();
        private static readonly object _cacheLock = new();
        private const int MaxCacheSize = 100;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string base64String && !string.IsNullOrEmpty(base64String))
            {
                try
                {
                    // Long strings are keyed by their hash, short ones by the string itself
                    var cacheKey = base64String.Length > MaxCacheSize 
                        ? GetHashString(base64String) 
                        : base64String;

                    // Check cache first
                    lock (_cacheLock)
                    {
                        // A hit returns the same frozen instance to every caller, so each of them
                        // shares one bitmap object.
                        if (_imageCache.TryGetValue(cacheKey, out var cachedImage))
                        {
                            return cachedImage;
                        }
                    }

                    // Decoding happens outside the lock, so two threads missing on the same key
                    // may both decode; the later write to the cache simply replaces the earlier
                    // one.
                    var imageBytes = System.Convert.FromBase64String(base64String);

                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // With OnLoad the pixels are read during EndInit, so the stream is never
                    // needed afterwards.
                    bitmap.StreamSource = new MemoryStream(imageBytes);
                    // OnLoad lets us Freeze() the bitmap so it can be shared safely.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze(); // Thread-safe + minor perf win

                    // Add to cache with size limit
                    lock (_cacheLock)
                    {
                        // Keeps the cache at most 100 entries. Dictionary enumeration order is not
                        // insertion order once removals happen, so the evicted entry is arbitrary.
                        if (_imageCache.Count >= MaxCacheSize)
                        {
                            // Evict the first key found (simple FIFO-like eviction)
                            var firstKey = string.Empty;
                            foreach (var key in _imageCache.Keys)
                            {
                                firstKey = key;
                                break;
                            }
                            if (!string.IsNullOrEmpty(firstKey))
                            {
                                _imageCache.Remove(firstKey);
                            }
                        }
                        // The indexer, not Add, so a key already stored by a racing thread
                        // overwrites instead of throwing.
                        _imageCache[cacheKey] = bitmap;
                    }

                    return bitmap;
                }
                catch (Exception)
                {
                    // Return placeholder image on error
                    return GetPlaceholderImage(parameter);
                }
            }

            return GetPlaceholderImage(parameter);
        }
        
        /// <summary>
        /// SHA-256 digest in base64, always 44 characters, so keys for long strings stay short
        /// while still telling different strings apart.
        /// </summary>
        private static string GetHashString(string input)
        {
            using var sha = SHA256.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(input);
            return System.Convert.ToBase64String(sha.ComputeHash(bytes));
        }

        public static void ClearCache()
        {
            lock (_cacheLock)
            {
                _imageCache.Clear();
            }
        }

        public static int CacheSize
        {
            get
            {
                lock (_cacheLock)
                {
                    return _imageCache.Count;
                }
            }
        }
        
        /// <summary>
        /// Parameter "room" selects the room placeholder; any other value, including null, selects
        /// the generic one.
        /// </summary>
        private BitmapImage GetPlaceholderImage(object parameter)
        {
            try
            {
                // Check if it's for room or outfit placeholder
                if (parameter?.ToString() == "room")
                {
                    return new BitmapImage(new Uri("pack://application:,,,/Assets/placeholder_room.png"));
                }
                return new BitmapImage(new Uri("pack://application:,,,/Assets/placeholder.png"));
            }
            catch (Exception)
            {
                // If the room placeholder fails, fall back to the default one
                return new BitmapImage(new Uri("pack://application:,,,/Assets/placeholder.png"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
