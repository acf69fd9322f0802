/*
 * Turns starting at logon on and off by adding or removing a named value in the current user's Run
 * key, and checks whether it is on. The value's data is the program path.
 */
using Microsoft.Win32;

namespace syslog_server
{
    /// <summary>
    /// Starting with Windows, through a value in the current user's Run registry key.
    /// </summary>
    public static class Util
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool IsAutoStartEnabled(string keyName, string assemblyLocation)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                // GetValue returns null for a missing value, and string.Equals on null gives
                // false. The comparison is exact and case-sensitive, so the same path in other
                // casing counts as off.
                return key != null && assemblyLocation.Equals(key.GetValue(keyName));
            }
        }

        public static void SetAutoStart(string keyName, string assemblyLocation)
        {
            // CreateSubKey opens the key writable, creating it first if it is missing.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                key.SetValue(keyName, assemblyLocation);
            }
        }

        public static void UnSetAutoStart(string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                // Passing false means a missing value is ignored instead of throwing.
                key.DeleteValue(keyName, false);
            }
        }
    }
}
