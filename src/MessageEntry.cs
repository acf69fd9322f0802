using System;

namespace syslog_server
{
    /// <summary>
    /// Syslog severities; the numbers are the remainder of the PRI divided by 8.
    /// </summary>
    public enum MessageEntryType
    {
        Unknown = -1,
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Info = 6,
        Debug = 7
    }

    /// <summary>
    /// Syslog facilities; the numbers are the PRI divided by 8.
    /// </summary>
    public enum MessageEntryFacility
    {
        Unknown = -1,
        Kernel = 0,
        User = 1,
        Mail = 2,
        System = 3,
        Security = 4,
        Syslog = 5,
        Printer = 6,
        News = 7,
        UUCP = 8,
        Cron = 9,
        Authorization = 10,
        FTP = 11,
        NTP = 12,
        LogAudit = 13,
        LogAlert = 14,
        Clock = 15,
        Local0 = 16,
        Local1 = 17,
        Local2 = 18,
        Local3 = 19,
        Local4 = 20,
        Local5 = 21,
        Local6 = 22,
        Local7 = 23
    }

    /// <summary>
    /// One received syslog message, a row of the message list. The properties are public because
    /// the list's columns bind to them.
    /// </summary>
    public class MessageEntry
    {
        public MessageEntry(MessageEntryType type, MessageEntryFacility facility, DateTime time, string ip, string message)
        {
            Type = type;
            Facility = facility;
            Time = time;
            IP = ip;
            Message = message;
        }

        public MessageEntryType Type { get; private set; }
        public MessageEntryFacility Facility { get; private set; }
        public DateTime Time { get; private set; }
        public string IP { get; private set; }
        public string Message { get; private set; }
    }
}
