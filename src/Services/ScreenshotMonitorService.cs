/*
 * Watches one folder for newly created PNG files and raises ScreenshotDetected with each file's
 * full path. StartMonitoring checks the folder, records a start time and builds a
 * FileSystemWatcher. The watcher's Created handler waits, confirms the file still exists and that
 * its creation time is later than the start time, then raises the event. StopMonitoring and
 * Dispose detach and release the watcher, so each instance has at most one live watcher.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace OutfitManager.Services
{
    public class ScreenshotMonitorService : IDisposable
    {
        private FileSystemWatcher? _watcher;
        /// <summary>
        /// Set on every StartMonitoring call. A file whose creation time is not later than this
        /// value is not reported.
        /// </summary>
        private DateTime _monitoringStartTime;
        
        public event EventHandler<string>? ScreenshotDetected;
        
        public void StartMonitoring(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentException("Screenshot folder path cannot be empty", nameof(folderPath));
            }
            
            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException($"Screenshot folder not found: {folderPath}");
            }
            
            _monitoringStartTime = DateTime.Now;
            
            // Calling StartMonitoring again first stops and disposes the previous watcher.
            StopMonitoring();
            _watcher = new FileSystemWatcher(folderPath)
            {
                Filter = "*.png",
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime
            };
            
            _watcher.Created += OnFileCreated;
            _watcher.EnableRaisingEvents = true;
        }
        
        /// <summary>
        /// Runs as async void on a thread-pool thread, so ScreenshotDetected subscribers are called
        /// off the UI thread. Any exception here is swallowed by the catch below, including one
        /// thrown by a subscriber.
        /// </summary>
        private async void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Wait a bit for file to be fully written
                await Task.Delay(500);
                
                var fileInfo = new FileInfo(e.FullPath);
                if (!fileInfo.Exists) return;
                
                // Check if the file was created after we started monitoring
                if (fileInfo.CreationTime > _monitoringStartTime)
                {
                    ScreenshotDetected?.Invoke(this, e.FullPath);
                }
            }
            catch (Exception)
            {
                // Ignore errors in file access
            }
        }
        
        public void StopMonitoring()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Created -= OnFileCreated;
                _watcher.Dispose();
                _watcher = null;
            }
        }
        
        public void Dispose()
        {
            StopMonitoring();
        }
    }
}
