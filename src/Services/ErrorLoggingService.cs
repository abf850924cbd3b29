/*
 * Writes error, warning and info entries to a per-day text file in a Logs folder under the user's
 * application data folder. Exception stack traces have user folder names and source locations
 * masked before writing. Every public method ends in WriteLog, which appends one line per call and
 * drops any write failure without passing it to the caller.
 */
using System;
using System.IO;

namespace OutfitManager.Services;

/// <summary>
/// Error logging service implementation.
/// </summary>
public class ErrorLoggingService : IErrorLoggingService
{
    private readonly string _logDirectory;

    public ErrorLoggingService()
    {
        _logDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "3DXOutfitManager",
            "Logs"
        );
        
        if (!Directory.Exists(_logDirectory))
        {
            Directory.CreateDirectory(_logDirectory);
        }
    }

    /// <summary>
    /// Context defaults to empty, so an entry logged without context starts its message with ": ".
    /// </summary>
    public void LogError(Exception exception, string context = "")
    {
        WriteLog("ERROR", $"{context}: {exception.Message}\n{SanitizeStackTrace(exception.StackTrace)}");
    }
    
    private string SanitizeStackTrace(string? stackTrace)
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
        var sanitizedLines = new System.Collections.Generic.List<string>();
        foreach (var line in lines)
        {
            // Keep method names but remove file paths
            var match = System.Text.RegularExpressions.Regex.Match(line, @"at (.+) in (.+):line (\d+)");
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

    public void LogWarning(string message, string context = "")
    {
        WriteLog("WARNING", $"{context}: {message}");
    }

    public void LogInfo(string message, string context = "")
    {
        WriteLog("INFO", $"{context}: {message}");
    }

    private void WriteLog(string level, string message)
    {
        try
        {
            // One file per calendar day, named with the yyyyMMdd pattern. The entry's timestamp
            // therefore carries only the time of day.
            string logFile = Path.Combine(_logDirectory, $"app_{DateTime.Now:yyyyMMdd}.log");
            string logEntry = $"[{DateTime.Now:HH:mm:ss}] [{level}] {message}\n";
            // AppendAllText creates the day's file on its first entry.
            File.AppendAllText(logFile, logEntry);
        }
        catch
        {
            // Ignore logging errors
        }
    }
}
