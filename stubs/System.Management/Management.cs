// Stand-in for Windows' WMI (System.Management), which Mono does not implement. It holds only the
// members that ClassicProgrammerForm calls and works on the ports folder: the path in the
// environment variable SERIAL_PORTS_DIR, else "serial-ports" in the temp folder. Each serial port
// is a sub-folder named by its port name (COM3) holding pnp_id, its PnP device ID.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    static class PortsFolder
    {
        public static string Path()
        {
            return Environment.GetEnvironmentVariable("SERIAL_PORTS_DIR")
                ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "serial-ports");
        }

        // Port folders in name order, with DeviceID and PNPDeviceID; hidden ones are still being
        // built or taken away.
        public static List<ManagementObject> Ports(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<ManagementObject>();
            return Directory.GetDirectories(folder).Select(System.IO.Path.GetFileName)
                .Where(name => !name.StartsWith(".")).OrderBy(name => name, StringComparer.Ordinal)
                .Select(port => new ManagementObject
                {
                    ["DeviceID"] = port,
                    ["PNPDeviceID"] = File.ReadAllText(System.IO.Path.Combine(folder, port, "pnp_id")).Trim()
                }).ToList();
        }
    }

    public class WqlEventQuery
    {
        internal readonly bool creation;
        internal readonly int seconds;

        public WqlEventQuery(string query)
        {
            creation = query.Contains("__InstanceCreationEvent");
            Match within = Regex.Match(query, @"WITHIN (\d+)");
            seconds = within.Success ? int.Parse(within.Groups[1].Value) : 1;
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        // The event; its TargetInstance is the port that appeared or went away.
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    // Polls the ports folder every WITHIN seconds and raises EventArrived for each port that
    // appeared (creation query) or went away (deletion query) since Start().
    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery query;
        private readonly string folder = PortsFolder.Path();
        private Thread poller;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public void Start()
        {
            lock (this)
            {
                if (poller != null)
                    return;
                List<ManagementObject> seen = PortsFolder.Ports(folder);
                Thread thread = null;
                thread = new Thread(() => Poll(thread, seen)) { IsBackground = true };
                poller = thread;
                thread.Start();
            }
        }

        // Returns at once: the polling thread ends by itself at its next look.
        public void Stop()
        {
            lock (this)
                poller = null;
        }

        private bool Running(Thread thread)
        {
            lock (this)
                return poller == thread;
        }

        private void Poll(Thread self, List<ManagementObject> seen)
        {
            while (true)
            {
                Thread.Sleep(query.seconds * 1000);
                List<ManagementObject> now = PortsFolder.Ports(folder);
                IEnumerable<ManagementObject> changed = query.creation ? Missing(now, seen) : Missing(seen, now);
                foreach (ManagementObject port in changed.ToList())
                {
                    if (!Running(self))
                        return;
                    EventArrived?.Invoke(this, new EventArrivedEventArgs { NewEvent = new ManagementBaseObject { ["TargetInstance"] = port } });
                }
                if (!Running(self))
                    return;
                seen = now;
            }
        }

        // The ports of one list whose names the other lacks.
        private static IEnumerable<ManagementObject> Missing(List<ManagementObject> ports, List<ManagementObject> from)
        {
            return ports.Where(port => !from.Any(other => other["DeviceID"].Equals(port["DeviceID"])));
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            internal set { properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    // Answers "SELECT * FROM Win32_SerialPort" with DeviceID and PNPDeviceID of each port.
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
        }

        public ManagementObject[] Get()
        {
            return PortsFolder.Ports(PortsFolder.Path()).ToArray();
        }
    }
}
