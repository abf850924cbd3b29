using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace OutfitManager.Services;

/// <summary>
/// Represents a single toast notification
/// </summary>
public class ToastNotification
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Message { get; set; } = string.Empty;
    public ToastType Type { get; set; }
    public DateTime Timestamp { get; set; }
}

/// <summary>
/// Singleton service for showing temporary toast notifications to the user.
/// Max 5 simultaneous toasts, auto-dismissal with configurable duration.
/// </summary>
public class ToastNotificationService
{
    private static ToastNotificationService? _instance;
    private static readonly object _instanceLock = new();
    private const int MaxToasts = 5;

    /// <summary>
    /// Changed only on the dispatcher thread, so a UI control can bind to it directly.
    /// </summary>
    private readonly ObservableCollection<ToastNotification> _activeToasts = new();
    /// <summary>
    /// Each toast's timer is kept so a manual dismiss can stop it before it fires.
    /// </summary>
    private readonly Dictionary<ToastNotification, DispatcherTimer> _toastTimers = new();
    private readonly object _collectionLock = new();

    public static ToastNotificationService Instance
    {
        get
        {
            // Double-checked lock: the lock is taken only while no instance exists yet.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    _instance ??= new ToastNotificationService();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Gets the observable collection of active toasts (for UI binding)
    /// </summary>
    public ObservableCollection<ToastNotification> ActiveToasts => _activeToasts;

    private ToastNotificationService()
    {
    }

    /// <summary>
    /// Shows a success toast notification (3s auto-dismiss)
    /// </summary>
    public void ShowSuccess(string message, int durationMs = 3000)
    {
        Show(message, ToastType.Success, durationMs);
    }

    /// <summary>
    /// Shows an info toast notification (3s auto-dismiss)
    /// </summary>
    public void ShowInfo(string message, int durationMs = 3000)
    {
        Show(message, ToastType.Info, durationMs);
    }

    /// <summary>
    /// Shows a warning toast notification (4s auto-dismiss)
    /// </summary>
    public void ShowWarning(string message, int durationMs = 4000)
    {
        Show(message, ToastType.Warning, durationMs);
    }

    /// <summary>
    /// Shows an error toast notification (5s auto-dismiss)
    /// </summary>
    public void ShowError(string message, int durationMs = 5000)
    {
        Show(message, ToastType.Error, durationMs);
    }

    /// <summary>
    /// Generic method to show a toast notification
    /// </summary>
    private void Show(string message, ToastType type, int durationMs)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
            return;

        // Invoke blocks the caller until the toast is added, and also moves the work to the UI
        // thread.
        dispatcher.Invoke(() =>
        {
            lock (_collectionLock)
            {
                var toast = new ToastNotification
                {
                    Message = message,
                    Type = type,
                    Timestamp = DateTime.Now
                };

                // Add to collection
                _activeToasts.Add(toast);

                // Enforce max 5 toasts - remove oldest if exceeding
                while (_activeToasts.Count > MaxToasts)
                {
                    // The new toast is at the end, so the first item is the oldest; a sixth toast
                    // removes one and leaves five.
                    var oldestToast = _activeToasts.FirstOrDefault();
                    if (oldestToast != null)
                    {
                        DismissInternal(oldestToast);
                    }
                }

                // Create auto-dismiss timer
                var timer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(durationMs)
                };

                timer.Tick += (s, e) =>
                {
                    // The timer is stopped first so it fires only once even if the dismiss is
                    // delayed.
                    timer.Stop();
                    Dismiss(toast);
                };

                timer.Start();
                // The timer is recorded after the trim, so the new toast itself is never removed
                // by it.
                _toastTimers[toast] = timer;
            }
        });
    }

    /// <summary>
    /// Dismisses a specific toast notification
    /// </summary>
    public void Dismiss(ToastNotification toast)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
            return;

        dispatcher.Invoke(() =>
        {
            lock (_collectionLock)
            {
                // Dismissing a toast that was already removed does nothing, because both lookups
                // just miss.
                DismissInternal(toast);
            }
        });
    }

    /// <summary>
    /// Internal method to dismiss toast (already within locked context)
    /// </summary>
    private void DismissInternal(ToastNotification toast)
    {
        // Stop and remove timer
        if (_toastTimers.TryGetValue(toast, out var timer))
        {
            // A stopped timer that is still referenced would otherwise never be released.
            timer.Stop();
            _toastTimers.Remove(toast);
        }

        // Remove from collection
        if (_activeToasts.Contains(toast))
        {
            _activeToasts.Remove(toast);
        }
    }

    /// <summary>
    /// Dismisses all active toast notifications
    /// </summary>
    public void DismissAll()
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
            return;

        dispatcher.Invoke(() =>
        {
            lock (_collectionLock)
            {
                // Stop all timers
                foreach (var timer in _toastTimers.Values)
                {
                    timer.Stop();
                }
                // Timers are stopped before clearing, so none fires later for a toast that is
                // gone.
                _toastTimers.Clear();

                // Clear all toasts
                _activeToasts.Clear();
            }
        });
    }
}
