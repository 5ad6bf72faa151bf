// Stand-in for WMI (System.Management), which Mono does not implement: it answers the queries the
// program makes, "SELECT <properties|*> FROM <class> [WHERE <property> LIKE|= "<value>"]", from
// this machine:
//   Win32_ComputerSystemProduct  UUID from /sys/class/dmi/id/product_uuid, else /etc/machine-id
//   Win32_PnPEntity              DeviceID USB\VID_xxxx&PID_yyyy\<serial>, Description, for each
//                                device in /sys/bus/usb/devices (when there is one)
//   any class                    the instances listed in the device file
// The device file is named by the environment variable WMI_DEVICES_FILE (default wmi-devices.txt
// in the working directory). Device stand-ins append a line to it when they start, one instance a
// line: the class, then '|'-separated Name=Value properties ('#' starts a comment line), e.g.
//   Win32_PnPEntity|DeviceID=USB\VID_079B&PID_0047\0001|Description=MorphoSmart
//   Win32_SerialPort|DeviceID=COM3|Description=Kaifa PIN pad
// A property an instance does not list reads as null.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
        }

        public string Path { get; }

        public bool IsConnected { get; private set; }

        /// <summary>Only this machine's CIMV2 namespace is served.</summary>
        public void Connect()
        {
            // Any other namespace throws, though WMI also serves others such as root\WMI; a remote
            // machine named at the front of the path is accepted and still answered from this
            // machine, and the ConnectionOptions are ignored.
            if (!Path.EndsWith(@"\root\CIMV2", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace " + Path);
            IsConnected = true;
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassName = className;
            this.properties = properties;
        }

        internal string ClassName { get; }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        /// <summary>
        /// A name the instance lacks gives null here, unlike WMI, which throws ManagementException
        /// for a property its class does not have.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            return properties.TryGetValue(propertyName, out value) ? value : null;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> properties) : base(className, properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Select = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<property>\w+)\s*(?<op>LIKE|=)\s*[""'](?<value>[^""']*)[""'])?\s*$",
            RegexOptions.IgnoreCase);
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            // Only a single WHERE condition using = or LIKE with a quoted value matches; AND, OR,
            // other operators or an unquoted value throw here, though WQL accepts them.
            Match match = Select.Match(query);
            if (!match.Success)
                throw new ManagementException("Invalid query " + query);
            string className = match.Groups["class"].Value;
            IEnumerable<ManagementBaseObject> found = Instances().Where(o => string.Equals(o.ClassName, className, StringComparison.OrdinalIgnoreCase));
            if (match.Groups["property"].Success)
            {
                string property = match.Groups["property"].Value, value = match.Groups["value"].Value;
                // LIKE turns only % and _ into wildcards; WQL's [ ] character sets are escaped and
                // so match literally.
                Regex pattern = new Regex("^" + (match.Groups["op"].Value == "=" ? Regex.Escape(value)
                    : Regex.Escape(value).Replace("%", ".*").Replace("_", ".")) + "$", RegexOptions.IgnoreCase);
                found = found.Where(o => o[property] != null && pattern.IsMatch(o[property].ToString()));
            }
            // Each instance keeps all its properties whatever the SELECT list names, whereas WMI
            // returns only the selected ones.
            return new ManagementObjectCollection(found.ToList());
        }

        public void Dispose()
        {
        }

        private static IEnumerable<ManagementBaseObject> Instances()
        {
            yield return Instance("Win32_ComputerSystemProduct", "UUID", MachineUuid());
            const string usb = "/sys/bus/usb/devices";
            if (Directory.Exists(usb))
                foreach (string device in Directory.GetDirectories(usb).Where(d => File.Exists(System.IO.Path.Combine(d, "idVendor"))))
                {
                    string vid = Read(device, "idVendor").ToUpperInvariant(), pid = Read(device, "idProduct").ToUpperInvariant();
                    yield return Instance("Win32_PnPEntity", "DeviceID", @"USB\VID_" + vid + "&PID_" + pid + @"\" + (Read(device, "serial") ?? System.IO.Path.GetFileName(device)),
                        "Description", Read(device, "product") ?? "USB device");
                }
            string file = Environment.GetEnvironmentVariable("WMI_DEVICES_FILE");
            if (string.IsNullOrEmpty(file))
                file = "wmi-devices.txt";
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                {
                    string[] fields = line.Split('|');
                    yield return Instance(fields[0].Trim(), fields.Skip(1).Where(f => f.Contains("="))
                        .SelectMany(f => new[] { f.Substring(0, f.IndexOf('=')).Trim(), f.Substring(f.IndexOf('=') + 1) }).ToArray());
                }
        }

        private static ManagementObject Instance(string className, params string[] namesAndValues)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                properties[namesAndValues[i]] = namesAndValues[i + 1];
            return new ManagementObject(className, properties);
        }

        /// <summary>The board's UUID, or the machine id written as one (8-4-4-4-12, upper case).</summary>
        private static string MachineUuid()
        {
            string uuid = Read("/sys/class/dmi/id", "product_uuid");
            if (uuid != null)
                return uuid.ToUpperInvariant();
            string id = Read("/etc", "machine-id") ?? string.Empty;
            return id.Length == 32 ? Guid.ParseExact(id, "N").ToString("D").ToUpperInvariant() : id;
        }

        private static string Read(string folder, string name)
        {
            try
            {
                return File.ReadAllText(System.IO.Path.Combine(folder, name)).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
