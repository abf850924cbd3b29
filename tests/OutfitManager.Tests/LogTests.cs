/*
 * Checks that the crash logger and the error logging service write the context, exception types,
 * messages and stack traces. The crash test clears the crash log folder first, then expects
 * exactly one crash file plus an identical latest copy. The error test expects two calls to
 * append, in call order, to the file named for today.
 */
using OutfitManager.Services;
using Xunit;

namespace OutfitManager.Tests;

public class LogTests : TempDataTest
{
    /// <summary>
    /// Throwing and catching gives the exception a stack trace that contains this method's name,
    /// which the log checks look for.
    /// </summary>
    private static Exception Thrown(Exception ex)
    {
        try { throw ex; } catch (Exception caught) { return caught; }
    }

    [Fact]
    public void CrashLogger_WritesTheCrashLogAndTheLatestCopy()
    {
        // The folder is fixed the first time CrashLogger is used in this process.
        var folder = CrashLogger.GetCrashLogDirectory();
        Directory.CreateDirectory(folder);
        // Deletes leftover files so the Single check below finds only the log written by this
        // test.
        foreach (var old in Directory.GetFiles(folder)) File.Delete(old);

        CrashLogger.LogCrash(Thrown(new InvalidOperationException("outer boom", new IOException("inner boom"))),
            "Save Category Operation", "IsTerminating: False");

        var text = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "crash_*.log")));
        // The latest-crash file must match the dated crash log exactly.
        Assert.Equal(text, File.ReadAllText(CrashLogger.GetLatestCrashLogPath()));
        foreach (var part in new[] { "Context: Save Category Operation", "IsTerminating: False", "Type: System.InvalidOperationException",
                     "Message: outer boom", "Type: System.IO.IOException", "Message: inner boom", nameof(Thrown) })
            Assert.Contains(part, text);
    }

    [Fact]
    public void ErrorLog_AppendsToTheDaysFile()
    {
        var service = new ErrorLoggingService();
        service.LogError(Thrown(new InvalidOperationException("first failure")), "Unobserved Task Exception");
        service.LogError(Thrown(new ArgumentException("second failure")), "Import");

        // The daily file name uses today's date as yyyyMMdd; both entries must be in it, first
        // before second, so the second call appends instead of overwriting.
        var text = File.ReadAllText(Path.Combine(AppFolder, "Logs", $"app_{DateTime.Now:yyyyMMdd}.log"));
        var first = text.IndexOf("[ERROR] Unobserved Task Exception: first failure", StringComparison.Ordinal);
        var second = text.IndexOf("[ERROR] Import: second failure", StringComparison.Ordinal);
        Assert.True(first >= 0 && second > first, text);
        Assert.Contains(nameof(Thrown), text);
    }
}
