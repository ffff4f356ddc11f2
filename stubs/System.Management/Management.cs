/*
 * Stand-in for WMI (System.Management). WMI_REPOSITORY names one XML file of class instances:
 * <Repository><Instance Class="Win32_Printer"><Property Name="PortName" Type="String">USB001
 * </Property>...</Instance>...</Repository>, each property with its CIM type (String, UInt16,
 * Boolean, ...), so that values unbox as from WMI. A query "Select * From CLASS ..." returns that
 * class's instances. An event watcher does what WQL's WITHIN does: every WithinInterval it reads
 * the instances of the class named in "TargetInstance ISA '...'" and raises
 * __InstanceCreationEvent and __InstanceDeletionEvent for those that appeared or went.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// This stub ignores the path, and its Connect does nothing. The real ManagementScope
        /// connects to the WMI namespace and throws if that fails.
        /// </summary>
        public ManagementScope(string path) { }
        public void Connect() { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) { QueryString = queryString; }
        public string QueryString { get; private set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string className) { ClassName = className; }
        public string ClassName { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        internal readonly List<PropertyData> Items = new List<PropertyData>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(string className)
        {
            ClassPath = new ManagementPath(className);
            Properties = new PropertyDataCollection();
        }

        public ManagementPath ClassPath { get; private set; }
        public PropertyDataCollection Properties { get; private set; }

        public object this[string propertyName]
        {
            get
            {
                PropertyData data = Properties.Items.FirstOrDefault(p => p.Name == propertyName);
                if (data == null)
                {
                    throw new ManagementException("Not found");
                }
                return data.Value;
            }
        }

        /// <summary>
        /// The class and property values, which tell one instance from another.
        /// </summary>
        internal string Key
        {
            get { return ClassPath.ClassName + ":" + string.Join(";", Properties.Items.Select(p => p.Name + "=" + p.Value)); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className) : base(className) { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;
        internal ManagementObjectCollection(List<ManagementObject> objects) { _objects = objects; }
        public int Count { get { return _objects.Count; } }
        public IEnumerator GetEnumerator() { return _objects.GetEnumerator(); }
    }

    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString) { _query = queryString; }
        public ManagementObjectSearcher(ObjectQuery query) : this(query.QueryString) { }

        public ManagementObjectCollection Get()
        {
            // Only the class after FROM is read, and any WHERE clause is ignored. "Select * from
            // Win32_Printer Where Default = TRUE" returns every printer here, while real WMI
            // applies the filter.
            Match match = Regex.Match(_query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }
            return new ManagementObjectCollection(Repository.Instances(match.Groups[1].Value));
        }
    }

    /// <summary>
    /// Reads the instances of a class from the file that WMI_REPOSITORY names.
    /// </summary>
    internal static class Repository
    {
        internal static List<ManagementObject> Instances(string className)
        {
            string file = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(file))
            {
                throw new ManagementException("WMI_REPOSITORY is not set");
            }
            var result = new List<ManagementObject>();
            foreach (XElement instance in XDocument.Load(file).Root.Elements("Instance"))
            {
                if (!string.Equals((string)instance.Attribute("Class"), className, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var managementObject = new ManagementObject((string)instance.Attribute("Class"));
                foreach (XElement property in instance.Elements("Property"))
                {
                    Type type = Type.GetType("System." + (string)property.Attribute("Type"), true, true);
                    managementObject.Properties.Items.Add(new PropertyData((string)property.Attribute("Name"),
                        Convert.ChangeType(property.Value, type, Globalization.CultureInfo.InvariantCulture)));
                }
                result.Add(managementObject);
            }
            return result;
        }
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
        public string Condition { get; set; }
        public TimeSpan WithinInterval { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }
        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery _query;
        private int _generation;

        public ManagementEventWatcher(WqlEventQuery query) { _query = query; }

        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Starts polling on a thread of its own; a Stop, or a later Start, ends that thread.
        /// </summary>
        public void Start()
        {
            int generation = Interlocked.Increment(ref _generation);
            // EventClassName is ignored, so both creation and deletion events are raised whatever
            // class the query names. A real watcher delivers only events of the queried class.
            string className = Regex.Match(_query.Condition ?? string.Empty, @"ISA\s+'(\w+)'", RegexOptions.IgnoreCase).Groups[1].Value;
            List<ManagementObject> seen = Repository.Instances(className);
            var thread = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(_query.WithinInterval);
                    if (generation != _generation)
                    {
                        return;
                    }
                    List<ManagementObject> now;
                    try
                    {
                        now = Repository.Instances(className);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    var seenKeys = new HashSet<string>(seen.Select(o => o.Key));
                    var nowKeys = new HashSet<string>(now.Select(o => o.Key));
                    List<ManagementObject> gone = seen.Where(o => !nowKeys.Contains(o.Key)).ToList();
                    List<ManagementObject> added = now.Where(o => !seenKeys.Contains(o.Key)).ToList();
                    seen = now;
                    foreach (ManagementObject o in gone)
                    {
                        Raise("__InstanceDeletionEvent", o, generation);
                    }
                    foreach (ManagementObject o in added)
                    {
                        Raise("__InstanceCreationEvent", o, generation);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Raise(string eventClass, ManagementObject target, int generation)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler == null || generation != _generation)
            {
                return;
            }
            var newEvent = new ManagementBaseObject(eventClass);
            newEvent.Properties.Items.Add(new PropertyData("TargetInstance", target));
            handler(this, new EventArrivedEventArgs(newEvent));
        }

        public void Stop()
        {
            Interlocked.Increment(ref _generation);
        }
    }
}
