/*
 * Tests Logger against real files in a temporary folder: lines go to the file of their day, and a
 * new Logger appends to an existing file.
 */
using System;
using System.IO;
using syslog_server;
using Xunit;

public class LoggerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own unique folder, which
    /// Dispose deletes with all its files.
    /// </summary>
    private readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public LoggerTests()
    {
        Directory.CreateDirectory(Folder);
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }

    private string[] ReadLog(string name)
    {
        // ReadWrite sharing lets the file be read while the logger still writes to it.
        using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(Folder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            // Removing empty entries drops the empty piece after the final line break, so the
            // array holds only written lines.
            return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [Fact]
    public void WritesEachMessageToItsDaysFileAndAppendsAfterRestart()
    {
        // The 589 milliseconds check that the fff part of the line stamp is written.
        DateTime day = new DateTime(2026, 3, 14, 9, 26, 53, 589);
        Logger log = new Logger(Folder, "syslog_", "log");
        log.OpenLogFile(day);
        log.LogMessage("[127.0.0.1:514, Notice] first", day);
        // Adding one second stays on the same day, so it goes to the same file, stamped
        // 09:26:54.589.
        log.LogMessage("second", day.AddSeconds(1));
        Assert.Equal(new[] { "2026-03-14 09:26:53.589 [127.0.0.1:514, Notice] first", "2026-03-14 09:26:54.589 second" }, ReadLog("syslog_2026-03-14.log"));

        // A time on the next day closes the 14th's file and opens syslog_2026-03-15.log.
        log.LogMessage("next day", day.AddDays(1));
        log.CloseLogFile();
        // The second call finds LogFile already null and does nothing.
        log.CloseLogFile();
        Assert.Equal(new[] { "2026-03-15 09:26:53.589 next day" }, ReadLog("syslog_2026-03-15.log"));
        Assert.Equal(2, ReadLog("syslog_2026-03-14.log").Length);

        Logger restarted = new Logger(Folder, "syslog_", "log");
        restarted.OpenLogFile(day);
        restarted.LogMessage("third", day);
        restarted.CloseLogFile();
        // The file is appended to, not replaced. Line order follows write order, not time, so
        // "third" at 09:26:53 comes after "second".
        Assert.Equal(new[] { "2026-03-14 09:26:53.589 [127.0.0.1:514, Notice] first", "2026-03-14 09:26:54.589 second", "2026-03-14 09:26:53.589 third" }, ReadLog("syslog_2026-03-14.log"));
    }
}
