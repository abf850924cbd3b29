namespace OutfitManager.Dialogs;

/// <summary>
/// Type of cache clear dialog to display, each with specific content, colors, and button layout.
/// </summary>
public enum CacheClearDialogType
{
    /// <summary>Cache directory was not found, prompts to verify VRChat installation (OK only)</summary>
    CacheNotFound,
    
    /// <summary>Cache found with animation sizes, prompts to clear (Yes/No)</summary>
    ConfirmClear,
    
    /// <summary>Cache cleared successfully (Yes/No)</summary>
    Success,
    
    /// <summary>Cache clearing process failed, prompts to retry (Yes/No)</summary>
    Failed,
    
    /// <summary>VRChat is running, prompts to close it first (Yes/No)</summary>
    ChatRunning
}
