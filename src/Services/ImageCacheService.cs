using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;
using OutfitManager.Converters;

namespace OutfitManager.Services;

/// <summary>
/// Service for caching and reusing BitmapImage objects to reduce memory usage.
/// </summary>
public class ImageCacheService
{
    private static ImageCacheService? _instance;
    private static readonly object _lock = new();
    
    // Cache dictionary: key = hash of Base64 string, value = BitmapImage with timestamp
    private readonly Dictionary<string, CachedImage> _cache = new();
    
    // Maximum number of cached images to prevent unlimited memory growth
    private readonly int _maxCacheSize;
    
    // Statistics
    private int _cacheHits;
    private int _cacheMisses;
    
    public static ImageCacheService Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    // The outer test skips the lock once the instance exists. The inner ??= stops
                    // two threads that both saw null from building two instances.
                    _instance ??= new ImageCacheService();
                }
            }
            return _instance;
        }
    }
    
    private ImageCacheService(int maxCacheSize = 100)
    {
        _maxCacheSize = maxCacheSize;
    }
    
    /// <summary>
    /// Gets or creates a cached BitmapImage from a Base64 string.
    /// </summary>
    /// <param name="base64String">The Base64-encoded image data.</param>
    /// <returns>A cached BitmapImage or null if the input is invalid.</returns>
    public BitmapImage? GetImage(string base64String)
    {
        if (string.IsNullOrEmpty(base64String))
            return null;
            
        // Strings of up to 100 characters are their own key, and longer ones use a SHA-256 hash.
        // Equal strings therefore share one entry.
        string cacheKey = GenerateCacheKey(base64String);
        
        // Every caller passing an equal string receives the same BitmapImage instance.
        lock (_cache)
        {
            // Check if image is already cached
            if (_cache.TryGetValue(cacheKey, out var cachedImage))
            {
                cachedImage.LastAccessed = DateTime.Now;
                cachedImage.AccessCount++;
                _cacheHits++;
                return cachedImage.Image;
            }
            
            _cacheMisses++;
            
            // Create new BitmapImage using the existing converter
            var converter = new Base64ToImageConverter();
            var image = converter.Convert(base64String, typeof(BitmapImage), null!, System.Globalization.CultureInfo.CurrentCulture) as BitmapImage;
            
            // A failed conversion is not cached, so each later call with that string retries and
            // counts as another miss.
            if (image != null)
            {
                // Add to cache
                EvictIfNeeded();
                _cache[cacheKey] = new CachedImage
                {
                    Image = image,
                    LastAccessed = DateTime.Now,
                    AccessCount = 1
                };
            }
            
            return image;
        }
    }
    
    /// <summary>
    /// Clears all cached images.
    /// </summary>
    public void ClearCache()
    {
        // The counters reset along with the entries, and the converter's own cache is emptied too.
        lock (_cache)
        {
            _cache.Clear();
            _cacheHits = 0;
            _cacheMisses = 0;
            
            // Also clear the Base64ToImageConverter cache
            Converters.Base64ToImageConverter.ClearCache();
        }
    }
    
    /// <summary>
    /// Gets cache statistics.
    /// </summary>
    public CacheStatistics GetStatistics()
    {
        lock (_cache)
        {
            // HitRate is 0 when there have been no lookups. For example, 3 hits and 1 miss give
            // 0.75.
            return new CacheStatistics
            {
                CacheSize = _cache.Count,
                MaxCacheSize = _maxCacheSize,
                CacheHits = _cacheHits,
                CacheMisses = _cacheMisses,
                HitRate = _cacheHits + _cacheMisses > 0 
                    ? (double)_cacheHits / (_cacheHits + _cacheMisses) 
                    : 0
            };
        }
    }
    
    /// <summary>
    /// Evicts least recently used images if cache is full.
    /// </summary>
    private void EvictIfNeeded()
    {
        if (_cache.Count < _maxCacheSize)
            return;
            
        // Evict enough items to make room for one more
        int evictionCount = _cache.Count - _maxCacheSize + 1;
        
        // The oldest LastAccessed goes first, and AccessCount breaks ties. This runs before each
        // insert, so the count never passes the limit and one entry is evicted: at 100 of 100, 100
        // - 100 + 1 = 1.
        var keysToEvict = _cache
            .OrderBy(kvp => kvp.Value.LastAccessed)
            .ThenBy(kvp => kvp.Value.AccessCount)
            .Take(evictionCount)
            .Select(kvp => kvp.Key)
            .ToList();
            
        foreach (var key in keysToEvict)
        {
            _cache.Remove(key);
        }
    }
    
    /// <summary>
    /// Generates a cache key from a Base64 string using SHA256 hash.
    /// </summary>
    private static string GenerateCacheKey(string base64String)
    {
        // Short strings are used directly as the key
        if (base64String.Length <= 100)
            return base64String.Substring(0, Math.Min(100, base64String.Length));
            
        // For longer strings, compute SHA256 hash
        return ComputeHash(base64String);
    }
    
    private static string ComputeHash(string input)
    {
        using var sha256 = SHA256.Create();
        byte[] bytes = Encoding.UTF8.GetBytes(input);
        byte[] hash = sha256.ComputeHash(bytes);
        // Base64 of the 32-byte digest, 44 characters long.
        return Convert.ToBase64String(hash);
    }
    
    /// <summary>
    /// Represents a cached image with metadata.
    /// </summary>
    private class CachedImage
    {
        public BitmapImage? Image { get; set; }
        public DateTime LastAccessed { get; set; }
        public int AccessCount { get; set; }
    }
    
    /// <summary>
    /// Cache statistics for monitoring performance.
    /// </summary>
    public class CacheStatistics
    {
        public int CacheSize { get; set; }
        public int MaxCacheSize { get; set; }
        public int CacheHits { get; set; }
        public int CacheMisses { get; set; }
        public double HitRate { get; set; }
    }
}
