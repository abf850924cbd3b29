/*
 * Writes a plain-text crash report for an exception to a CrashLogs folder under roaming AppData,
 * once under a timestamped name and once as latest_crash.log, whose path the getters expose. The
 * static constructor creates the folder once; if that throws, the type cannot be initialized and
 * every later use of it throws. Reports are built under a lock so concurrent crashes write one at
 * a time, and any failure while writing is swallowed so logging itself never throws.
 */
using System;
using System.IO;
using System.Text;

namespace OutfitManager.Services
{
    public static class CrashLogger
    {
        private static readonly string CrashLogDirectory;
        private static readonly object _lockObject = new object();

        static CrashLogger()
        {
            CrashLogDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "3DXOutfitManager",
                "CrashLogs"
            );

            if (!Directory.Exists(CrashLogDirectory))
            {
                Directory.CreateDirectory(CrashLogDirectory);
            }
        }

        public static void LogCrash(Exception exception, string? context = null, string? additionalInfo = null)
        {
            // Serializes writes from different threads; two crashes in the same second still map
            // to the same timestamped name, and the later report replaces the earlier.
            lock (_lockObject)
            {
                try
                {
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    string fileName = $"crash_{timestamp}.log";
                    string filePath = Path.Combine(CrashLogDirectory, fileName);

                    var sb = new StringBuilder();
                    sb.AppendLine("=".PadRight(80, '='));
                    sb.AppendLine("OUTFIT MANAGER CRASH LOG");
                    sb.AppendLine("=".PadRight(80, '='));
                    sb.AppendLine();
                    sb.AppendLine($"Timestamp: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    sb.AppendLine($"OS: {Environment.OSVersion}");
                    sb.AppendLine($"CLR Version: {Environment.Version}");
                    sb.AppendLine();

                    if (!string.IsNullOrEmpty(context))
                    {
                        sb.AppendLine($"Context: {context}");
                        sb.AppendLine();
                    }

                    if (!string.IsNullOrEmpty(additionalInfo))
                    {
                        sb.AppendLine("Additional Information:");
                        sb.AppendLine(additionalInfo);
                        sb.AppendLine();
                    }

                    sb.AppendLine("Exception Details:");
                    sb.AppendLine("-".PadRight(80, '-'));
                    sb.AppendLine($"Type: {exception.GetType().FullName}");
                    sb.AppendLine($"Message: {exception.Message}");
                    sb.AppendLine();

                    // Only the first inner exception's type and message are listed here; deeper
                    // ones appear only in the stack trace section.
                    if (exception.InnerException != null)
                    {
                        sb.AppendLine("Inner Exception:");
                        sb.AppendLine($"  Type: {exception.InnerException.GetType().FullName}");
                        sb.AppendLine($"  Message: {exception.InnerException.Message}");
                        sb.AppendLine();
                    }

                    sb.AppendLine("Stack Trace:");
                    sb.AppendLine("-".PadRight(80, '-'));
                    sb.AppendLine(GetFullStackTrace(exception));
                    sb.AppendLine();

                    // Both files are overwritten if present, so latest_crash.log holds the most
                    // recent report that was written.
                    File.WriteAllText(filePath, sb.ToString());

                    string latestCrashPath = Path.Combine(CrashLogDirectory, "latest_crash.log");
                    File.WriteAllText(latestCrashPath, sb.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks the InnerException chain, writing each trace and putting a separator line before
        /// every trace after the first: an exception with one inner yields two traces split by
        /// "---&gt; Inner Exception Stack Trace:". An exception that was never thrown has a null
        /// trace, which adds an empty line.
        /// </summary>
        private static string GetFullStackTrace(Exception exception)
        {
            var sb = new StringBuilder();
            var currentException = exception;

            while (currentException != null)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("---> Inner Exception Stack Trace:");
                }

                sb.AppendLine(currentException.StackTrace);
                currentException = currentException.InnerException;
            }

            return sb.ToString();
        }

        public static string GetLatestCrashLogPath()
        {
            return Path.Combine(CrashLogDirectory, "latest_crash.log");
        }

        public static string GetCrashLogDirectory()
        {
            return CrashLogDirectory;
        }
    }
}
