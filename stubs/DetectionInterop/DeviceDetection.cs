// Stand-in for the device-detection COM component and its interop assembly, which cannot be had
// here. Built twice from this one source: as DetectionInterop (the product detection service) and,
// with COMLIB defined, as Interop.DeviceDetectionCOMLib (the warranty checker). It "finds" the
// devices listed in the text file named by the environment variable DEVICE_DETECTION_LIST, one
// device a line: DetectMethod|DeviceType|IpAddress|IsDefaultPrinter|ModelName|ModelNumber|SerialNumber|VidPid
// A device counts only when the channel its DetectMethod names (USB, SYSTEM_BIOS, HTTP, SNMP,
// ENUM_PRINTER, SLP, WSD) is switched on. DEVICE_DETECTION_STEP_MS sets the pause per channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

#if COMLIB
namespace DeviceDetectionCOMLib
#else
namespace DetectionInterop
#endif
{
    public delegate void DetectionProgressEventHandler(int progressPercent, object results);
    public delegate void DetectionCompleteEventHandler(object results);
    public delegate void DetectionErrorEventHandler(int errorCode);

    public interface Device
    {
        string DetectMethod { get; }
        string DeviceType { get; }
        string IpAddress { get; }
        bool IsDefaultPrinter { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string SerialNumber { get; }
        string VidPid { get; }
    }

    public class DeviceClass : Device
    {
        public string DetectMethod { get; set; }
        public string DeviceType { get; set; }
        public string IpAddress { get; set; }
        public bool IsDefaultPrinter { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string VidPid { get; set; }
    }

    public interface DeviceCollection
    {
        int Count { get; }
        Device this[int index] { get; }
    }

    /// <summary>Items are numbered from 1, as in the COM collection.</summary>
    public class DeviceCollectionClass : DeviceCollection
    {
        private readonly List<Device> _devices;

        public DeviceCollectionClass(IEnumerable<Device> devices)
        {
            _devices = new List<Device>(devices);
        }

        public int Count { get { return _devices.Count; } }

        public Device this[int index] { get { return _devices[index - 1]; } }
    }

    public interface DeviceDetection
    {
        bool USB { get; set; }
        bool SystemBios { get; set; }
        bool HTTP { get; set; }
        bool SNMP { get; set; }
        bool EnumPrinter { get; set; }
        bool SLP { get; set; }
        bool WSD { get; set; }
        int MaximumTimeOut { get; set; }
        event DetectionProgressEventHandler DetectionProgress;
        event DetectionCompleteEventHandler DetectionComplete;
        event DetectionErrorEventHandler DetectionError;
        void Detect();
        DeviceCollection DetectSync();
    }

    public class DeviceDetectionClass : DeviceDetection
    {
        public const int ListUnreadableError = 2;

        public bool USB { get; set; }
        public bool SystemBios { get; set; }
        public bool HTTP { get; set; }
        public bool SNMP { get; set; }
        public bool EnumPrinter { get; set; }
        public bool SLP { get; set; }
        public bool WSD { get; set; }
        public int MaximumTimeOut { get; set; }

        public event DetectionProgressEventHandler DetectionProgress;
        public event DetectionCompleteEventHandler DetectionComplete;
        public event DetectionErrorEventHandler DetectionError;

        /// <summary>Starts the scan on its own thread; results arrive through the events.</summary>
        public void Detect()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>Scans and returns every device found; an unreadable list throws.</summary>
        public DeviceCollection DetectSync()
        {
            List<Device> listed = ReadList();
            return new DeviceCollectionClass(Channels().Where(c => c.Value).SelectMany(c => Found(listed, c.Key)));
        }

        private void Run()
        {
            List<Device> listed;
            try
            {
                listed = ReadList();
            }
            catch (Exception)
            {
                Raise(() => DetectionError?.Invoke(ListUnreadableError));
                return;
            }

            int step = int.TryParse(Environment.GetEnvironmentVariable("DEVICE_DETECTION_STEP_MS"), out int ms) ? ms : 500;
            var on = Channels().Where(c => c.Value).Select(c => c.Key).ToList();
            var found = new List<Device>();
            for (int i = 0; i < on.Count; i++)
            {
                Thread.Sleep(step);
                found.AddRange(Found(listed, on[i]));
                int percent = (i + 1) * 100 / on.Count;
                Raise(() => DetectionProgress?.Invoke(percent, new DeviceCollectionClass(found)));
            }
            Raise(() => DetectionComplete?.Invoke(new DeviceCollectionClass(found)));
        }

        /// <summary>A COM server ignores what its event sinks throw; so does the stand-in.</summary>
        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception)
            {
            }
        }

        private Dictionary<string, bool> Channels()
        {
            return new Dictionary<string, bool>
            {
                { "USB", USB }, { "SYSTEMBIOS", SystemBios }, { "HTTP", HTTP }, { "SNMP", SNMP },
                { "ENUMPRINTER", EnumPrinter }, { "SLP", SLP }, { "WSD", WSD }
            };
        }

        private static IEnumerable<Device> Found(List<Device> listed, string channel)
        {
            return listed.Where(d => (d.DetectMethod ?? "").Replace("_", "").ToUpperInvariant() == channel);
        }

        private static List<Device> ReadList()
        {
            return File.ReadAllLines(Environment.GetEnvironmentVariable("DEVICE_DETECTION_LIST"))
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split('|'))
                .Select(f => (Device)new DeviceClass
                {
                    DetectMethod = f[0], DeviceType = f[1], IpAddress = f[2], IsDefaultPrinter = f[3] == "1",
                    ModelName = f[4], ModelNumber = f[5], SerialNumber = f[6], VidPid = f.Length > 7 ? f[7] : ""
                })
                .ToList();
        }
    }
}
