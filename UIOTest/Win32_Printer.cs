/*
 * Reads printers from WMI's root\cimv2 Win32_Printer class and copies chosen properties into plain
 * objects. Both query methods run the same WQL query. For each kept printer they fill every public
 * field of a new Win32_Printer by reflection, reading the WMI property whose name equals the
 * field's name and passing it through ConvertValue to the field's type. GetDefaultPrinter keeps
 * the first printer flagged Default, and GetUSBPrinterList keeps every printer whose port name
 * contains "USB".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using IXVEVO.Common.Utils;

namespace UIOTest
{
    //Printer class wraps around a C# ManagementObject which provides
    //access to a WMI object which in this case is Win32_Printer.
    //The PrinterStatus is an enumeration that uses an int as its value.

    //Printer Base Class that has properties
    public class Win32_Printer
    {
        /// <summary>
        /// Each public field name must match a WMI Win32_Printer property exactly, because
        /// reflection uses the field name as the property key. A field with no matching property
        /// makes the lookup fail.
        /// </summary>
        public String DriverName;
        public String Name;
        public string PortName;
        /// <summary>
        /// It is filled by parsing the numeric WMI value's string form with Enum.Parse. For
        /// example, a raw value 3 becomes "3" and then the PrinterStatus member with value 3.
        /// </summary>
        public PrinterStatus PrinterStatus;
        public static Win32_Printer GetDefaultPrinter()
        {
            
            
            ManagementScope scope = new ManagementScope("\\root\\cimv2");
            
            scope.Connect();

            string queryText = "Select * From Win32_Printer";
            ObjectQuery objectQuery = new ObjectQuery(queryText);
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(objectQuery);
            ManagementObjectCollection myPrinterList = searcher.Get();

            // If no printer is flagged Default, this empty object is returned with every field
            // unset.
            Win32_Printer defaultPrinter = new Win32_Printer();

            foreach (ManagementObject printerObject in myPrinterList)
            {
                // The WMI Default property is read as a bool. The first printer where it is true
                // is copied, and the loop stops.
                if ((bool)printerObject["Default"])
                {
                    Win32_Printer printer = new Win32_Printer();
                    FieldInfo[] properties = typeof(Win32_Printer).GetFields();
                    foreach (FieldInfo property in properties)
                    {
                        property.SetValue(printer, ConvertValue(printerObject[property.Name], property.FieldType));
                    }
                    defaultPrinter = printer;
                    break;
                }

            }
            return defaultPrinter;

        }

        public static List<Win32_Printer> GetUSBPrinterList()
        {


            ManagementScope scope = new ManagementScope("\\root\\cimv2");

            scope.Connect();

            string queryText = "Select * From Win32_Printer";
            ObjectQuery objectQuery = new ObjectQuery(queryText);
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(objectQuery);
            ManagementObjectCollection myPrinterList = searcher.Get();

            List<Win32_Printer> printerList = new List<Win32_Printer>();

            string PortName=String.Empty;
            foreach (ManagementObject printerObject in myPrinterList)
            {
                // This is a case-sensitive substring test. A port such as "USB001" is kept, while
                // "LPT1:" is skipped.
                PortName = printerObject["PortName"].ToString();
                
                if (  PortName.Contains("USB"))
                {
                    Win32_Printer printer = new Win32_Printer();
                    FieldInfo[] properties = typeof(Win32_Printer).GetFields();
                    foreach (FieldInfo property in properties)
                    {
                        property.SetValue(printer, ConvertValue(printerObject[property.Name], property.FieldType));
                    }
                    printerList.Add(printer);
                    
                }

            }
            return printerList;

        }

        //Converter method that converts query result values into their proper types
        //You can see I am using the PrinterStatus enumeration to be more specific
        private static Object ConvertValue(Object value, Type type)
        {
            // A null WMI value, or a target type not listed below, yields null.
            if (value != null)
            {
                if (type == typeof(DateTime))
                {
                    string strValue = value.ToString();
                    // WMI datetime strings carry fractional seconds and an offset after a '.'.
                    // Only the 14 digits before it are parsed as yyyyMMddHHmmss. A string without
                    // '.' makes IndexOf return -1, and Substring then throws.
                    strValue = strValue.Substring(0, strValue.IndexOf("."));
                    return DateTime.ParseExact(strValue, "yyyyMMddHHmmss", null);
                }
                else if (type == typeof(Int64))
                {
                    return Convert.ToInt64(value);
                }
                else if (type == typeof(Int32))
                {
                    return Convert.ToInt32(value);
                }
                else if (type == typeof(Int16))
                {
                    return Convert.ToInt16(value);
                }
                else if (type == typeof(String))
                {
                    return value.ToString();
                }
                else if (type == typeof(PrinterStatus))
                {
                    // Enum.Parse accepts the number's string form, so any integer parses, even one
                    // with no named member.
                    return (PrinterStatus)Enum.Parse(typeof(PrinterStatus), value.ToString());
                }
            }
            return null;
        }


    }
}
