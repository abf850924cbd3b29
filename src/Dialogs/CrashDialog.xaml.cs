/*
 * Shows an unhandled exception to the user and offers ways to report it. The constructor builds
 * one plain-text report from the exception and keeps it in _errorDetails, and both the copy button
 * and the optional save on exit reuse that same text. The two text boxes show the raw message and
 * a sanitized full exception string. Every stack text passes through SanitizeStackTrace before it
 * is displayed or reported, which masks user folder names and source locations. ShouldContinue
 * records which exit button was pressed, so the caller can read it after the window closes and
 * decide whether to keep running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OutfitManager.Services;

namespace OutfitManager.Dialogs
{
    public partial class CrashDialog : Window
    {
        private readonly Exception _exception;
        /// <summary>
        /// Built once in the constructor and copied or saved unchanged, so the clipboard text and
        /// the desktop file both carry the time the dialog opened, not the time of the click.
        /// </summary>
        private readonly string _errorDetails;
        /// <summary>
        /// Passed to explorer.exe as its only argument by OpenLogs_Click, and also named in the
        /// warning if that fails.
        /// </summary>
        private readonly string _logPath;
        /// <summary>
        /// Appears in the report's contact section and is the text CopyDiscord_Click puts on the
        /// clipboard.
        /// </summary>
        private const string DiscordUsername = "support.contact";
        /// <summary>
        /// Opened through the shell by OpenWebsite_Click, so the system's default handler for the
        /// address decides what opens it.
        /// </summary>
        private const string WebsiteUrl = "https://support.example";
        
        /// <summary>
        /// Only Continue_Click sets this to true. Closing the window any other way, such as from
        /// the title bar, leaves it false, the same as the close-app button.
        /// </summary>
        public bool ShouldContinue { get; private set; }
        
        public CrashDialog(Exception exception, string logPath)
        {
            InitializeComponent();
            
            _exception = exception;
            _logPath = logPath;
            // The report is generated before the text boxes are filled. The stack box then gets
            // the sanitized ToString, which holds type, message, inner exceptions and trace
            // together.
            _errorDetails = GenerateErrorReport(exception);
            
            // Populate error information
            ErrorMessageText.Text = exception.Message;
            StackTraceText.Text = SanitizeStackTrace(exception.ToString());
        }
        
        /// <summary>
        /// Uses whatever directory CrashLogger reports for its crash logs as the folder the logs
        /// button opens.
        /// </summary>
        public CrashDialog(Exception exception) : this(exception, CrashLogger.GetCrashLogDirectory())
        {
        }
        
        /// <summary>
        /// Builds the report in fixed sections, in this order: a header with local time and runtime
        /// details, the error type and message, the sanitized trace, an inner-exception section
        /// only when there is one, system facts, and the contact lines.
        /// </summary>
        private string GenerateErrorReport(Exception ex)
        {
            var report = new StringBuilder();
            report.AppendLine("=== 3DXChat Outfit Manager - Error Report ===");
            report.AppendLine($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            report.AppendLine("Version: 0.2.2");
            report.AppendLine($"OS: {Environment.OSVersion}");
            report.AppendLine($".NET Version: {Environment.Version}");
            report.AppendLine();
            report.AppendLine("=== Error Details ===");
            report.AppendLine($"Type: {ex.GetType().FullName}");
            report.AppendLine($"Message: {ex.Message}");
            report.AppendLine();
            report.AppendLine("=== Stack Trace (Sanitized) ===");
            // Uses StackTrace rather than ToString, so this section holds only frames, since type
            // and message are already written above. An exception that was never thrown has a null
            // StackTrace and gets the placeholder text instead.
            report.AppendLine(SanitizeStackTrace(ex.StackTrace));
            
            if (ex.InnerException != null)
            {
                report.AppendLine();
                report.AppendLine("=== Inner Exception ===");
                // Only one level gets its own heading, but the inner exception's ToString includes
                // any further nested inner exceptions as well.
                report.AppendLine(SanitizeStackTrace(ex.InnerException.ToString()));
            }
            
            report.AppendLine();
            report.AppendLine("=== System Information ===");
            report.AppendLine($"Machine Name: {Environment.MachineName}");
            report.AppendLine($"User: {Environment.UserName}");
            report.AppendLine($"64-bit OS: {Environment.Is64BitOperatingSystem}");
            report.AppendLine($"64-bit Process: {Environment.Is64BitProcess}");
            report.AppendLine($"Processor Count: {Environment.ProcessorCount}");
            // Both divisions are integer divisions and truncate. For example, 157,286,400 bytes /
            // 1024 / 1024 = 150 MB, and anything under 1 MB prints as 0.
            report.AppendLine($"Working Set: {Environment.WorkingSet / 1024 / 1024} MB");
            report.AppendLine();
            report.AppendLine("=== Contact ===");
            report.AppendLine($"Discord: {DiscordUsername}");
            report.AppendLine($"Website: {WebsiteUrl}");
            
            return report.ToString();
        }
        
        /// <summary>
        /// Sanitizes stack trace by removing sensitive file paths
        /// </summary>
        private string SanitizeStackTrace(string? stackTrace)
        {
            // Null or empty input gives a fixed placeholder, so a report section is never left
            // blank.
            if (string.IsNullOrEmpty(stackTrace))
                return "No stack trace available";
            
            // Replace sensitive paths while keeping useful information
            var sanitized = Regex.Replace(stackTrace, @"C:\\Users\\[^\\\r\n]+\\", @"C:\Users\[USER]\") // User folders
                .Replace(@"C:\Program Files\", @"C:\Program Files\") // Keep Program Files
                .Replace(@"C:\Program Files (x86)\", @"C:\Program Files (x86)\") // Keep Program Files (x86)
                .Replace(@"C:\Windows\", @"C:\Windows\") // Keep Windows
                .Replace(@"C:\", @"C:\") // Keep C: drive base
                ;
            
            // Remove absolute file paths in stack traces
            var lines = sanitized.Split('\n');
            var sanitizedLines = new System.Collections.Generic.List<string>();
            
            // A line that matches the frame pattern is rebuilt from scratch, dropping its leading
            // indentation and any trailing '\r' left by splitting on '\n'. Other lines pass
            // through as they are.
            foreach (var line in lines)
            {
                var sanitizedLine = line;
                
                // If this line contains "at" and "in", keep only the method name
                var match = System.Text.RegularExpressions.Regex.Match(line, @"at (.+) in (.+):line (\d+)");
                if (match.Success)
                {
                    var methodName = match.Groups[1].Value;
                    sanitizedLine = $"at {methodName} in [FILE]:line [NUMBER]";
                }
                
                sanitizedLines.Add(sanitizedLine);
            }
            
            // Lines are rejoined with '\n' only.
            return string.Join("\n", sanitizedLines);
        }
        
        /// <summary>
        /// Copies the whole report, not just the visible message, so what the user pastes also
        /// carries the system details and the sanitized trace.
        /// </summary>
        private void CopyError_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can throw while another process holds the clipboard. The catch
                // below then shows the failure, and no button feedback happens.
                Clipboard.SetText(_errorDetails);
                
                // Visual feedback
                if (sender is Button button)
                {
                    // Captured before it is overwritten so the timer can put it back.
                    var originalContent = button.Content;
                    button.Content = "✓ Copied!";
                    // Disabled while it shows "Copied", so a repeat click cannot take that text
                    // as the original content.
                    button.IsEnabled = false;
                    
                    // Reset button after 2 seconds
                    var timer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    // Each click creates its own timer, and the handler stops it on its first
                    // tick, so it fires once and the button returns to its captured content.
                    timer.Tick += (s, args) =>
                    {
                        button.Content = originalContent;
                        button.IsEnabled = true;
                        timer.Stop();
                    };
                    timer.Start();
                }
                
                // The box is modal and shown after the button change. The dispatcher keeps running
                // under it, so the two-second reset can happen before the user dismisses it.
                MessageBox.Show(
                    "Error details copied to clipboard!\n\nYou can now paste them in Discord when contacting support.",
                    "Copied",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to copy: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Uses the same button feedback as CopyError_Click but shows no confirmation box. A
        /// failure is ignored and leaves the button unchanged.
        /// </summary>
        private void CopyDiscord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(DiscordUsername);
                
                // Visual feedback
                if (sender is Button button)
                {
                    var originalContent = button.Content;
                    button.Content = "✓ Copied!";
                    // Disabled while it shows "Copied", so a repeat click cannot take that text
                    // as the original content.
                    button.IsEnabled = false;
                    
                    // Reset button after 2 seconds
                    var timer = new System.Windows.Threading.DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(2)
                    };
                    timer.Tick += (s, args) =>
                    {
                        button.Content = originalContent;
                        button.IsEnabled = true;
                        timer.Stop();
                    };
                    timer.Start();
                }
            }
            catch { }
        }
        
        private void OpenWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute is what lets a web address act as FileName. Any error, such as
                // no registered handler, is swallowed.
                Process.Start(new ProcessStartInfo
                {
                    FileName = WebsiteUrl,
                    UseShellExecute = true
                });
            }
            catch { }
        }
        
        private void OpenLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open the crash log folder
                Process.Start("explorer.exe", _logPath);
            }
            catch (Exception ex)
            {
                // The path is included so the user can find the folder by hand.
                MessageBox.Show($"Failed to open logs folder: {_logPath}\n\n{ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        
        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            ShouldContinue = true;
            // The save runs before Close, so its message boxes appear while the dialog is still on
            // screen.
            SaveLogIfRequested();
            Close();
        }
        
        private void CloseApp_Click(object sender, RoutedEventArgs e)
        {
            // Set explicitly even though false is the default, so the result does not depend on
            // the property's starting value.
            ShouldContinue = false;
            SaveLogIfRequested();
            Close();
        }
        
        private void SaveLogIfRequested()
        {
            // IsChecked is a nullable bool, so comparing to true treats an indeterminate box the
            // same as unchecked.
            if (SaveLogCheckBox.IsChecked == true)
            {
                try
                {
                    var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    // The name carries a second-resolution timestamp, _yyyyMMdd_HHmmss.
                    // WriteAllText replaces any existing file with the same name.
                    var fileName = $"3DXChat_OutfitManager_Error_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                    var filePath = Path.Combine(desktop, fileName);
                    File.WriteAllText(filePath, _errorDetails);
                    
                    MessageBox.Show(
                        $"Error log saved to:\n{filePath}",
                        "Log Saved",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to save log file: {ex.Message}", "Save Error", 
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        
        /// <summary>
        /// Selects all text when clicking in the error message TextBox (without selection)
        /// </summary>
        private void ErrorMessageText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Checking SelectionLength leaves a selection the user is dragging alone, so only a
            // bare caret placement selects everything. SelectAll raises SelectionChanged again,
            // but the length is then nonzero, so the handler does not repeat.
            if (ErrorMessageText.SelectionLength == 0 && !string.IsNullOrEmpty(ErrorMessageText.Text))
            {
                ErrorMessageText.SelectAll();
            }
        }
        
        /// <summary>
        /// Selects all text when TextBox gets focus (by keyboard or other means)
        /// </summary>
        private void ErrorMessageText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ErrorMessageText.Text))
            {
                ErrorMessageText.SelectAll();
            }
        }
        
        /// <summary>
        /// Selects all text when clicking in the stack trace TextBox (without selection)
        /// </summary>
        private void StackTraceText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Same rule as the message box handler: only an empty selection on non-empty text
            // triggers SelectAll.
            if (StackTraceText.SelectionLength == 0 && !string.IsNullOrEmpty(StackTraceText.Text))
            {
                StackTraceText.SelectAll();
            }
        }
        
        /// <summary>
        /// Selects all text when TextBox gets focus (by keyboard or other means)
        /// </summary>
        private void StackTraceText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(StackTraceText.Text))
            {
                StackTraceText.SelectAll();
            }
        }
    }
}
