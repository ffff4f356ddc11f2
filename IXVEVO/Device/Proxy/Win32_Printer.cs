/*
 * Reads printers from WMI's Win32_Printer class and copies a few of their properties into plain
 * objects. Both query methods fill each public field of a new Win32_Printer by reflection. Each
 * field gets the WMI property of the same name, passed through ConvertValue to the field's type.
 * GetDefaultPrinter returns a printer that WMI flags as default. GetUSBPrinterList returns the
 * idle printers on a USB port whose driver name does not contain "Fax".
 */
using System.Management;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using IXVEVO.Common.Utils;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// This class deals with Printer status and deserialization of win32_Printer Object
    /// </summary>
    public class Win32_Printer
    {
        /// <summary>
        /// This class used for deserialization of win32_printer object using management objecct query language
        /// </summary>
        public string DriverName;
        /// <summary>
        /// Each public field name is used as the WMI property key during reflection. A field with
        /// no matching Win32_Printer property makes the indexer throw.
        /// </summary>
        public string Name;
        public string PortName;
        /// <summary>
        /// This field is filled from the numeric WMI value's string form, so a raw 3 becomes Idle.
        /// </summary>
        public PrinterStatus PrinterStatus;

        /// <summary>
        /// This method gets the default printer name
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetDefaultPrinter")]
        public static extern bool GetDefaultPrinter(System.Text.StringBuilder pszBuffer,
            ref int pcchBuffer);

        /// <summary>
        /// This method returns the default printer's all properties and populated like instance of TPrinter
        /// </summary>
        public static Win32_Printer GetDefaultPrinter()
        {
            var scope = new ManagementScope(@"\root\cimv2");
            scope.Connect();
            // WMI already filters on Default here, and the loop below checks the flag again on
            // each result.
            var selectQuery = @"Select * from Win32_Printer Where Default = TRUE";

            var searcher = new ManagementObjectSearcher(selectQuery);

            ManagementObjectCollection objectCollection = searcher.Get();

            // This object is returned as it is, with every field unset, when no printer matches.
            var printer = new Win32_Printer();

            // The loop has no break, so if several objects pass the check, the last one is
            // returned.
            foreach (ManagementObject printerObject in objectCollection)
            {
                if ((Boolean)printerObject["Default"])
                {
                    var tPrinter = new Win32_Printer();

                    foreach (var itemField in tPrinter.GetType().GetFields())
                    {
                        // A null property value becomes null through ConvertValue.
                        itemField.SetValue(tPrinter, ConvertValue(printerObject[itemField.Name], itemField.FieldType));

                    }
                    printer = tPrinter;


                }
            }
            return printer;
        }

        /// <summary>
        /// This method fills the list of idle printers connected on a USB port
        /// </summary>
        public static List<Win32_Printer> GetUSBPrinterList()
        {
            var scope = new ManagementScope(@"\root\cimv2");
            scope.Connect();
            var selectQuery = @"Select * From Win32_Printer";

            var searcher = new ManagementObjectSearcher(selectQuery);
            ManagementObjectCollection objectCollection = searcher.Get();

            var printer = new List<Win32_Printer>();

            string portName = string.Empty;
            ushort status;

            foreach (ManagementObject printerObject in objectCollection)
            {
                // A printer whose PortName is null throws here, because ToString is called on it.
                portName = printerObject["PortName"].ToString();
                // PrinterStatus is unboxed directly to UInt16, matching its CIM uint16 type. A
                // boxed value of any other type throws InvalidCastException.
                status = (UInt16)printerObject["PrinterStatus"];

                // The port test is a case-sensitive substring match, and Idle is 3. A printer on
                // "USB001" with status 3 passes, while one on "LPT1:" or with status 4 (Printing)
                // is skipped.
                if (portName.Contains("USB") && status == (ushort)PrinterStatus.Idle)
                {

                    var tPrinter = new Win32_Printer();
                    foreach (var itemField in tPrinter.GetType().GetFields())
                    {
                        itemField.SetValue(tPrinter, ConvertValue(printerObject[itemField.Name], itemField.FieldType));
                        // Once DriverName is set, a case-sensitive "Fax" in it discards the object
                        // being filled and stops filling the rest of its fields.
                        if (itemField.Name == "DriverName" && printerObject[itemField.Name].ToString().Contains("Fax"))
                        {
                            tPrinter = null;
                            break;
                        }

                    }
                    // A null here marks a fax driver, so only non-fax printers reach the list.
                    if (tPrinter != null)
                    {
                        printer.Add(tPrinter);
                    }
                }
            }
            return printer;
        }
    
       /// <summary>
       /// This method converts the convert value to respective mapping type
       /// </summary>
        private static object ConvertValue(object value, Type type)
        {
            // A null WMI value, or a field type not listed below, yields null.
            if (value != null)
            {

                if (type == typeof(DateTime))
                {
                    string dateString = value.ToString();
                    // A WMI datetime has the form yyyyMMddHHmmss.ffffff followed by an offset, and
                    // only the 14 digits before the '.' are parsed. A string with no '.' makes
                    // IndexOf return -1, and Substring then throws.
                    dateString = dateString.Substring(0, dateString.IndexOf("."));

                    return DateTime.ParseExact(dateString, "yyyyMMddHHmmss", null);
                }
                if (type == typeof(long))
                    return Convert.ToInt64(value);

                if (type == typeof(int))
                {

                    return Convert.ToInt32(value);
                }
                // Convert.ToInt16 throws OverflowException outside -32768 to 32767, for example on
                // a UInt32 of 40000.
                if (type == typeof(short))
                {
                    return Convert.ToInt16(value);

                }
                if (type == typeof(string))
                {
                    return value.ToString();

                }
                if (type == typeof(PrinterStatus))
                {
                    // Enum.Parse accepts the number's string form, so a raw 9 gives
                    // (PrinterStatus)9 even though no member has that value.
                    return (PrinterStatus)System.Enum.Parse(typeof(PrinterStatus), value.ToString());

                }
            }
            return null;
        }
    }
}
