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
        All
    }
}
