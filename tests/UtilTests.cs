/*
 * Drives the autostart helpers against the real registry: set, check with the right and a wrong
 * path, then remove.
 */
using System;
using syslog_server;
using Xunit;

public class UtilTests
{
    [Fact]
    public void AutoStartIsEnabledOnlyForTheSetPathUntilUnset()
    {
        // A fresh unique name keeps the test off any existing Run value.
        string keyName = "SysLogServerTest" + Guid.NewGuid().ToString("N");
        const string exe = @"C:\Programs\syslog_server.exe";
        Assert.False(Util.IsAutoStartEnabled(keyName, exe));

        Util.SetAutoStart(keyName, exe);
        Assert.True(Util.IsAutoStartEnabled(keyName, exe));
        // A different path counts as off even though the value exists.
        Assert.False(Util.IsAutoStartEnabled(keyName, @"C:\Other\syslog_server.exe"));

        Util.UnSetAutoStart(keyName);
        Assert.False(Util.IsAutoStartEnabled(keyName, exe));
    }
}
