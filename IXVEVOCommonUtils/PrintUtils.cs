/*
 * Declares the Windows spooler call that copies the default printer's name into a caller-supplied
 * buffer.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace IXVEVO.Common.Utils
{
    public class PrintUtils
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int size);
    }
}
