/*
 * Values of the PrinterStatus property of WMI's Win32_Printer class, shared by both Win32_Printer
 * copies; 3 is idle.
 */
namespace IXVEVO.Common.Utils
{
    public enum PrinterStatus
    {
        Other = 1,
        Unknown,
        Idle,
        Printing,
        WarmUp,
        StoppedPrinting,
        Offline
    }
}
