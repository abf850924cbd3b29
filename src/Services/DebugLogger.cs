using System;
using System.Collections.Generic;
using System.Linq;

namespace OutfitManager.Services;

/// <summary>
/// Unified logging service for debugging purposes.
/// </summary>
public static class DebugLogger
{
    private static readonly List<string> _logs = new List<string>();
    private static readonly object _lock = new object();
    /// <summary>
    /// Off by default, so nothing is stored and no event is raised until a caller enables it.
    /// </summary>
    private static bool _isEnabled = false;
    private static int _maxLogs = 1000;

    /// <summary>
    /// Event raised when a log is added.
    /// </summary>
    public static event EventHandler<string>? LogAdded;

    /// <summary>
    /// Gets or sets whether logging is enabled.
    /// </summary>
    public static bool IsEnabled
    {
        get => _isEnabled;
        set => _isEnabled = value;
    }

    /// <summary>
    /// Logs a message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    public static void Log(string message)
    {
        // Checked outside the lock, so a call racing a toggle may still log once.
        if (!_isEnabled)
            return;

        // LogAdded handlers run while this lock is held, on the caller's thread, and get the
        // message without the timestamp. Other threads' log calls wait until the handlers return.
        lock (_lock)
        {
            string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
            string logEntry = $"[{timestamp}] {message}";
            
            _logs.Add(logEntry);
            
            // Maintain max log limit
            if (_logs.Count > _maxLogs)
            {
                // Only the oldest entry is dropped per call. After SetMaxLogs lowers the limit,
                // the list shrinks by one entry per new log rather than all at once.
                _logs.RemoveAt(0);
            }

            // Raise event
            LogAdded?.Invoke(null, message);
        }
    }

    /// <summary>
    /// Logs an info message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    public static void LogInfo(string message)
    {
        Log($"INFO: {message}");
    }

    /// <summary>
    /// Logs a warning message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    public static void LogWarning(string message)
    {
        Log($"WARN: {message}");
    }

    /// <summary>
    /// Logs an error message.
    /// </summary>
    /// <param name="message">The message to log.</param>
    public static void LogError(string message)
    {
        Log($"ERROR: {message}");
    }

    /// <summary>
    /// Logs an exception with context.
    /// Stack trace paths are sanitized to remove sensitive information.
    /// </summary>
    /// <param name="ex">The exception to log.</param>
    /// <param name="context">Optional context about where the exception occurred.</param>
    public static void LogError(Exception ex, string? context = null)
    {
        string message = string.IsNullOrEmpty(context) 
            ? ex.Message 
            : $"{context}: {ex.Message}";

        // Writes two separate entries, the message and then the stack, each with its own
        // timestamp. Another thread's entry can land between them.
        Log($"ERROR: {message}");
        
        // Log sanitized stack trace
        if (ex.StackTrace != null)
        {
            Log($"STACK: {SanitizeStackTrace(ex.StackTrace)}");
        }
    }
    
    /// <summary>
    /// Sanitizes stack trace by removing file paths while keeping method names.
    /// </summary>
    private static string SanitizeStackTrace(string stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace))
            return "No stack trace available";
            
        // Replace file paths with generic placeholders
        var sanitized = System.Text.RegularExpressions.Regex.Replace(stackTrace, @"C:\\Users\\[^\\\r\n]+\\", @"C:\Users\[USER]\")
            .Replace("C:\\Program Files\\", "C:\\Program Files\\")
            .Replace("C:\\Program Files (x86)\\", "C:\\Program Files (x86)\\")
            .Replace("C:\\Windows\\", "C:\\Windows\\");
        
        // Remove line numbers that might reveal file structure
        var lines = sanitized.Split('\n');
        var sanitizedLines = new List<string>();
        foreach (var line in lines)
        {
            // Keep method names but remove file paths
            var match = System.Text.RegularExpressions.Regex.Match(line, @"at (.+) in (.+):line (\d+)");
            // Frame lines of the form "at M in F:line N" keep only M. Frames without file info
            // pass through unchanged.
            if (match.Success)
            {
                // "at Method in File:line 123" -> "at Method in [FILE]:line [NUMBER]"
                var sanitizedLine = $"at {match.Groups[1].Value} in [FILE]:line [NUMBER]";
                sanitizedLines.Add(sanitizedLine);
            }
            else
            {
                sanitizedLines.Add(line);
            }
        }
        
        return string.Join("\n", sanitizedLines);
    }

    /// <summary>
    /// Gets all logs as a list of strings.
    /// </summary>
    /// <returns>List of all log entries.</returns>
    public static List<string> GetAllLogs()
    {
        lock (_lock)
        {
            // Returns a copy, so callers can enumerate it while other threads keep logging.
            return _logs.ToList();
        }
    }

    /// <summary>
    /// Clears all logs.
    /// </summary>
    public static void Clear()
    {
        lock (_lock)
        {
            _logs.Clear();
        }
    }

    /// <summary>
    /// Gets the current log count.
    /// </summary>
    /// <returns>Number of logs stored.</returns>
    public static int GetLogCount()
    {
        lock (_lock)
        {
            return _logs.Count;
        }
    }

    /// <summary>
    /// Sets the maximum number of logs to retain.
    /// </summary>
    /// <param name="maxLogs">Maximum number of logs.</param>
    public static void SetMaxLogs(int maxLogs)
    {
        // Floor of 100: SetMaxLogs(10) keeps 100 entries. This is written without taking the lock.
        _maxLogs = Math.Max(100, maxLogs);
    }
}
