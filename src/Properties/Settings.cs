/*
 * Keeps the program's options and the main window's size and position in per-user settings. Each
 * property reads and writes the base class's string-keyed store, casting the stored object to its
 * declared type. When no value has been saved, the DefaultSettingValue text, converted to that
 * type, is used. Everything goes through the single instance from Default, so every caller sees
 * the same values. Changes last between runs only after the base class's Save is called.
 */
using System.Configuration;

namespace syslog_server.Properties
{
    /// <summary>
    /// The user settings: the options and the window's last state, kept per user between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its members can be used from more than one thread.
        /// The static field makes it the only instance handed out.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Starts as True in a fresh settings store and stays so until it is set to False and
        /// saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsUpgradeRequired
        {
            // The indexer returns object, so the cast requires the stored value to really be a
            // bool; the key string must match the property name exactly.
            get { return (bool)this["IsUpgradeRequired"]; }
            set { this["IsUpgradeRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AlertWhenMinimized
        {
            get { return (bool)this["AlertWhenMinimized"]; }
            set { this["AlertWhenMinimized"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MinimizeToTray
        {
            get { return (bool)this["MinimizeToTray"]; }
            set { this["MinimizeToTray"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Autoscroll
        {
            get { return (bool)this["Autoscroll"]; }
            set { this["Autoscroll"] = value; }
        }

        /// <summary>
        /// The eight Display flags match, by name, the eight named severities of MessageEntryType;
        /// Unknown has no flag. All default to True.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayEmergency
        {
            get { return (bool)this["DisplayEmergency"]; }
            set { this["DisplayEmergency"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayAlert
        {
            get { return (bool)this["DisplayAlert"]; }
            set { this["DisplayAlert"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayCritical
        {
            get { return (bool)this["DisplayCritical"]; }
            set { this["DisplayCritical"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayError
        {
            get { return (bool)this["DisplayError"]; }
            set { this["DisplayError"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayWarning
        {
            get { return (bool)this["DisplayWarning"]; }
            set { this["DisplayWarning"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayNotice
        {
            get { return (bool)this["DisplayNotice"]; }
            set { this["DisplayNotice"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayInfo
        {
            get { return (bool)this["DisplayInfo"]; }
            set { this["DisplayInfo"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayDebug
        {
            get { return (bool)this["DisplayDebug"]; }
            set { this["DisplayDebug"] = value; }
        }

        /// <summary>
        /// Defaults to False, so nothing is written to a log until this is turned on and saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LogEnable
        {
            get { return (bool)this["LogEnable"]; }
            set { this["LogEnable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LogFolder
        {
            get { return (string)this["LogFolder"]; }
            set { this["LogFolder"] = value; }
        }

        /// <summary>
        /// With this default and the "log" extension below, Logger.OpenLogFile builds names like
        /// syslog_2026-03-14.log for the day 2026-03-14.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("syslog_")]
        public string LogPrefix
        {
            get { return (string)this["LogPrefix"]; }
            set { this["LogPrefix"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("log")]
        public string LogExtension
        {
            get { return (string)this["LogExtension"]; }
            set { this["LogExtension"] = value; }
        }

        /// <summary>
        /// Stored as double, not int. The defaults give an 800 by 500 window whose top-left corner
        /// is at 100, 100.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("800")]
        public double FormWidth
        {
            // The default text "800" is converted to the double 800.0 before this cast sees it.
            get { return (double)this["FormWidth"]; }
            set { this["FormWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public double FormHeight
        {
            get { return (double)this["FormHeight"]; }
            set { this["FormHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double FormLeft
        {
            get { return (double)this["FormLeft"]; }
            set { this["FormLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double FormTop
        {
            get { return (double)this["FormTop"]; }
            set { this["FormTop"] = value; }
        }
    }
}
