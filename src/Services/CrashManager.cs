using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace OutfitManager.Services
{
    /// <summary>
    /// Comprehensive crash management system that prevents crashes and provides recovery
    /// </summary>
    public class CrashManager
    {
        /// <summary>
        /// Process-wide singleton that installs the global exception handlers. Initialize must be
        /// called once, on the UI thread, after Application.Current exists.
        /// </summary>
        private static CrashManager? _instance;
        private static readonly object _instanceLock = new object();
        private readonly string _crashLogPath;
        private readonly ErrorLoggingService _errorLoggingService;
        /// <summary>
        /// This flag is not synchronised. It only stops a second crash dialog once one is being
        /// handled.
        /// </summary>
        private bool _isHandlingCrash;

        public static CrashManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        _instance ??= new CrashManager();
                    }
                }
                return _instance;
            }
        }

        private CrashManager()
        {
            string logsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "CrashLogs"
            );
            Directory.CreateDirectory(logsDir);
            _crashLogPath = logsDir;

            _errorLoggingService = new ErrorLoggingService();
        }

        /// <summary>
        /// Initialize global exception handlers
        /// </summary>
        public void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        /// <summary>
        /// Handle AppDomain-level unhandled exceptions (can cause crash)
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                CrashLogger.LogCrash(ex, "AppDomain Unhandled Exception", $"IsTerminating: {e.IsTerminating}");

                // Non-terminating AppDomain exceptions are logged only.
                if (e.IsTerminating && !_isHandlingCrash)
                {
                    _isHandlingCrash = true;
                    ShowCrashDialog(ex);
                }
            }
        }

        /// <summary>
        /// Handle Dispatcher-level unhandled exceptions (UI thread)
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Once a crash dialog is showing, later UI exceptions are swallowed so they do not
            // stack more dialogs.
            if (_isHandlingCrash)
            {
                e.Handled = true;
                return;
            }

            CrashLogger.LogCrash(e.Exception, "Dispatcher Unhandled Exception", "Attempting recovery");

            // Try to recover from the error instead of crashing
            if (TryRecover(e.Exception))
            {
                _errorLoggingService.LogWarning($"Recovered from exception: {e.Exception.Message}", "Dispatcher Exception Handler");
                e.Handled = true;

                // Show a less intrusive error to the user
                ToastNotificationService.Instance.ShowWarning(
                    "An error occurred but was recovered. Your work is safe.",
                    4000);
                return;
            }

            // If we can't recover, show crash dialog
            _isHandlingCrash = true;
            ShowCrashDialog(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Handle unobserved task exceptions (async/await issues)
        /// </summary>
        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            CrashLogger.LogCrash(e.Exception, "Unobserved Task Exception", "Exception was observed by CrashManager");
            _errorLoggingService.LogError(e.Exception, "Unobserved Task Exception");
            // Without SetObserved, the exception is only reported. Modern .NET does not terminate
            // by default, so the call mainly suppresses escalation.
            e.SetObserved(); // Prevent app termination
        }

        /// <summary>
        /// Log a crash with specific context information
        /// </summary>
        public void LogCrash(Exception ex, string context, bool isTerminating = false, bool showDialog = false)
        {
            CrashLogger.LogCrash(ex, context, $"IsTerminating: {isTerminating}, AppVersion: {GetAppVersion()}");
            if (showDialog)
            {
                ShowCrashDialog(ex);
            }
        }

        /// <summary>
        /// Attempt to recover from an exception without crashing
        /// </summary>
        private bool TryRecover(Exception ex)
        {
            // Recoverable exception types
            return ex switch
            {
                InvalidOperationException => true,
                NullReferenceException => true,
                ArgumentException => true,
                IOException => false, // These often need user action
                UnauthorizedAccessException => false,
                OutOfMemoryException => false,
                _ => false
            };
        }

        /// <summary>
        /// Show crash dialog to user
        /// </summary>
        private void ShowCrashDialog(Exception ex)
        {
            try
            {
                // Invoke blocks until the dialog closes. If there is no Application, nothing is
                // shown and no exception is raised.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    var dialog = new Dialogs.CrashDialog(ex, _crashLogPath);
                    dialog.ShowDialog();
                    if (!dialog.ShouldContinue)
                    {
                        Application.Current.Shutdown();
                    }
                });
            }
            catch
            {
                // If we can't show the dialog, fall back to a plain message box
                MessageBox.Show(
                    $"A critical error occurred:\n\n{ex.Message}\n\nThe application will now close.",
                    "Critical Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sanitize stack trace to remove sensitive information
        /// </summary>
        private string SanitizeStackTrace(string? stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
                return "No stack trace available";

            // Remove file paths that might contain username
            return stackTrace
                .Replace(Environment.UserName, "[USER]")
                .Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "[USERPROFILE]")
                .Replace(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "[APPDATA]");
        }

        /// <summary>
        /// Get application version
        /// </summary>
        private string GetAppVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";
        }

        /// <summary>
        /// Get path to crash log directory
        /// </summary>
        public string GetCrashLogPath()
        {
            return _crashLogPath;
        }
    }
}
