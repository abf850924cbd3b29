using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace OutfitManager.Services
{
    /// <summary>
    /// Deletes the game's avatar cache file from the user's Documents folder. Nothing here stops
    /// the game or checks whether it is running before deleting.
    /// </summary>
    public class CacheClearingService
    {
        private readonly string _cachePath;

        /// <summary>
        /// Size in bytes of the cache file removed by the last successful ClearCacheAsync.
        /// </summary>
        public long ClearedSize { get; private set; }

        public CacheClearingService()
        {
            // Cache file is located at: C:\Users\User\Documents\3DXChat\Cache\Avatars.cache
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            _cachePath = Path.Combine(documentsPath, "3DXChat", "Cache", "Avatars.cache");
        }

        /// <summary>
        /// Check if the cache file exists
        /// </summary>
        public bool CacheExists()
        {
            try
            {
                return File.Exists(_cachePath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get the size of the cache file in bytes
        /// </summary>
        public long GetCacheSize()
        {
            try
            {
                if (File.Exists(_cachePath))
                {
                    var fileInfo = new FileInfo(_cachePath);
                    return fileInfo.Length;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get formatted cache size string
        /// </summary>
        public string GetFormattedCacheSize(long? sizeInBytes = null)
        {
            // Divides by 1024 until the value is under 1024 or the unit reaches GB. 1,572,864
            // bytes becomes "1.5 MB". Without a size, the cache file's current size is used.
            long bytes = sizeInBytes ?? GetCacheSize();
            if (bytes == 0)
                return "0 Bytes";

            string[] sizes = { "Bytes", "KB", "MB", "GB" };
            int order = 0;
            double size = bytes;

            while (size >= 1024 && order < sizes.Length - 1)
            {
                order++;
                size /= 1024;
            }

            return $"{size:0.##} {sizes[order]}";
        }

        /// <summary>
        /// Clear the cache by deleting the cache file
        /// Returns true if successful, false otherwise
        /// </summary>
        public async Task<bool> ClearCacheAsync()
        {
            try
            {
                // A missing cache reports false, the same result as a failed delete.
                if (!File.Exists(_cachePath))
                {
                    return false;
                }

                long size = GetCacheSize();
                await Task.Run(() =>
                {
                    // Try to delete multiple times in case file is locked
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            File.Delete(_cachePath);
                            break;
                        }
                        catch (IOException)
                        {
                            if (i == 2) throw; // Last attempt, throw the exception
                            System.Threading.Thread.Sleep(1000); // Wait 1 second before retry
                        }
                    }
                });

                ClearedSize = size;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get the cache file path for display purposes
        /// </summary>
        public string GetCachePath()
        {
            return _cachePath;
        }

        /// <summary>
        /// Check if 3D Chat is currently running
        /// </summary>
        public bool Is3DXChatRunning()
        {
            try
            {
                // Matches the process name without the .exe extension. Access errors are reported
                // as not running.
                var processes = Process.GetProcessesByName("3DXChat");
                return processes.Length > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
