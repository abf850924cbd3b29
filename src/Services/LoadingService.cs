using System;
using System.Windows;
using System.Windows.Threading;

namespace OutfitManager.Services;

/// <summary>
/// Service for managing application loading states and status messages.
/// </summary>
public class LoadingService
{
    private static LoadingService? _instance;
    private static readonly object _lock = new();
    
    /// <summary>
    /// Gets the singleton instance of LoadingService.
    /// </summary>
    public static LoadingService Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    // The inner ??= keeps two threads that both saw null from creating two
                    // instances.
                    _instance ??= new LoadingService();
                }
            }
            return _instance;
        }
    }
    
    /// <summary>
    /// Gets or sets whether the application is currently loading.
    /// </summary>
    public bool IsLoading { get; private set; }
    
    /// <summary>
    /// Gets or sets the currently display message.
    /// </summary>
    public string LoadingMessage { get; private set; } = "Loading...";
    
    /// <summary>
    /// Gets or sets the progress text for large operations.
    /// </summary>
    public string ProgressText { get; private set; } = string.Empty;
    
    /// <summary>
    /// Gets or sets whether to show progress text.
    /// </summary>
    public bool ShowProgress { get; private set; }
    
    /// <summary>
    /// Gets or sets the current status text.
    /// </summary>
    public string StatusText { get; private set; } = "Ready";
    
    /// <summary>
    /// Gets or sets the status type (for color coding).
    /// </summary>
    public StatusType StatusType { get; private set; }
    
    /// <summary>
    /// Event raised when loading state changes.
    /// </summary>
    public event EventHandler<bool>? LoadingStateChanged;
    
    /// <summary>
    /// Event raised when loading message changes.
    /// </summary>
    public event EventHandler<string>? LoadingMessageChanged;
    
    /// <summary>
    /// Event raised when status text changes.
    /// </summary>
    public event EventHandler<string>? StatusTextChanged;
    
    /// <summary>
    /// Event raised when status type changes.
    /// </summary>
    public event EventHandler<StatusType>? StatusTypeChanged;
    
    /// <summary>
    /// Private, so Instance is the only way to obtain one.
    /// </summary>
    private LoadingService()
    {
    }
    
    /// <summary>
    /// Shows the loading overlay with an optional message.
    /// </summary>
    /// <param name="message">The loading message to display.</param>
    public void ShowLoading(string message = "Loading...")
    {
        // Every member marshals onto the UI thread with a synchronous Invoke. It can be called
        // from any thread and returns only after the handlers have run. Application.Current must
        // exist.
        Application.Current.Dispatcher.Invoke(() =>
        {
            IsLoading = true;
            LoadingMessage = message;
            // SetStatus dispatches again. On the UI thread Invoke runs the delegate inline, so the
            // status events fire before LoadingStateChanged.
            SetStatus(message, StatusType.Loading);
            
            LoadingStateChanged?.Invoke(this, true);
            LoadingMessageChanged?.Invoke(this, message);
        });
    }
    
    /// <summary>
    /// Hides the loading overlay.
    /// </summary>
    public void HideLoading()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // LoadingMessage is left as it was, and the next ShowLoading overwrites it.
            IsLoading = false;
            // Sets Ready even if a success or error status was showing.
            SetStatus("Ready", StatusType.Ready);
            
            LoadingStateChanged?.Invoke(this, false);
        });
    }
    
    /// <summary>
    /// Updates the loading message.
    /// </summary>
    /// <param name="message">The new loading message.</param>
    public void UpdateMessage(string message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            LoadingMessage = message;
            LoadingMessageChanged?.Invoke(this, message);
        });
    }
    
    /// <summary>
    /// Shows progress text for operations (e.g., "Scanning 1,247/3,892 files...").
    /// </summary>
    /// <param name="progressText">The progress text to display.</param>
    public void UpdateProgress(string progressText)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ProgressText = progressText;
            // Empty or null text hides the progress. These two properties raise no event, so
            // listeners must read them.
            ShowProgress = !string.IsNullOrEmpty(progressText);
        });
    }
    
    /// <summary>
    /// Hides progress text.
    /// </summary>
    public void HideProgress()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            ShowProgress = false;
            ProgressText = string.Empty;
        });
    }
    
    /// <summary>
    /// Sets the status text with optional type for color coding.
    /// </summary>
    /// <param name="statusText">The status message text.</param>
    /// <param name="statusType">The type of status (for color coding).</param>
    public void SetStatus(string statusText, StatusType statusType = StatusType.Info)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            StatusText = statusText;
            StatusType = statusType;
            
            StatusTextChanged?.Invoke(this, statusText);
            StatusTypeChanged?.Invoke(this, statusType);
        });
    }
    
    /// <summary>
    /// Sets the status to ready state.
    /// </summary>
    public void SetStatusReady()
    {
        SetStatus("Ready", StatusType.Ready);
    }
    
    /// <summary>
    /// Sets the status to success state with an optional message.
    /// </summary>
    /// <param name="message">Success message to display.</param>
    /// <param name="durationMs">How long to show the message before resetting (0 = don't reset).</param>
    public void SetStatusSuccess(string message, int durationMs = 2000)
    {
        SetStatus(message, StatusType.Success);
        
        // A durationMs of 0 or less keeps the message until something else sets the status.
        if (durationMs > 0)
        {
            // ContinueWith runs on a thread pool thread, and SetStatusReady goes through the
            // dispatcher. The reset does not check the current status, so a message set during the
            // delay is also replaced by Ready.
            System.Threading.Tasks.Task.Delay(durationMs).ContinueWith(_ =>
            {
                SetStatusReady();
            });
        }
    }
    
    /// <summary>
    /// Sets the status to warning state with a message.
    /// </summary>
    /// <param name="message">Warning message to display.</param>
    /// <param name="durationMs">How long to show the message before resetting (0 = don't reset).</param>
    public void SetStatusWarning(string message, int durationMs = 3000)
    {
        SetStatus(message, StatusType.Warning);
        
        if (durationMs > 0)
        {
            System.Threading.Tasks.Task.Delay(durationMs).ContinueWith(_ =>
            {
                SetStatusReady();
            });
        }
    }
    
    /// <summary>
    /// Sets the status to error state with a message.
    /// </summary>
    /// <param name="message">Error message to display.</param>
    /// <param name="durationMs">How long to show the message before resetting (0 = don't reset).</param>
    public void SetStatusError(string message, int durationMs = 4000)
    {
        SetStatus(message, StatusType.Error);
        
        if (durationMs > 0)
        {
            System.Threading.Tasks.Task.Delay(durationMs).ContinueWith(_ =>
            {
                SetStatusReady();
            });
        }
    }
    
    /// <summary>
    /// Executes an async operation with loading state.
    /// </summary>
    /// <param name="operation">The async operation to execute.</param>
    /// <param name="loadingMessage">The loading message to display.</param>
    /// <returns>A task representing the operation.</returns>
    public async System.Threading.Tasks.Task ExecuteWithLoadingAsync(Func<System.Threading.Tasks.Task> operation, string loadingMessage = "Loading...")
    {
        try
        {
            // ShowLoading sits inside the try, so HideLoading runs even if showing or the
            // operation throws. The exception still propagates.
            ShowLoading(loadingMessage);
            await operation();
        }
        finally
        {
            // Overlapping operations are not counted. The first one to finish hides the overlay
            // while the other is still running.
            HideLoading();
        }
    }
    
    /// <summary>
    /// Executes an async operation with loading state and returns a result.
    /// </summary>
    /// <typeparam name="T">The type of result to return.</typeparam>
    /// <param name="operation">The async operation to execute.</param>
    /// <param name="loadingMessage">The loading message to display.</param>
    /// <returns>The result of the operation.</returns>
    public async System.Threading.Tasks.Task<T> ExecuteWithLoadingAsync<T>(Func<System.Threading.Tasks.Task<T>> operation, string loadingMessage = "Loading...")
    {
        try
        {
            ShowLoading(loadingMessage);
            return await operation();
        }
        finally
        {
            HideLoading();
        }
    }
}
