/*
 * Severities numbered Error 1, Warning 2, Message 3, MustWrite 4 and All 5; Logger compares these
 * numbers.
 */
namespace IXVEVO.Common.Utils
{
    /// <summary>
    /// Enumerator to log in detail
    /// </summary>
    public enum EnumLogSeverity
    {
        Error = 1,
        Warning,
        Message,
        MustWrite,
        All,
        // Names the proxy library logs with, each taking the value of one above.
        ERROR = Error,
        WarningSevere = Warning,
        INFORM = Message,
        Information = Message,
        ALL = All,
        DEBUG = All,
        Verbose = All
    }
}
