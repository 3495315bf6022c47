// Stand-in for USB hot-plug notification by the operating system: watches the simulated device
// file and reports the devices that leave and the HID devices that arrive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;

namespace Stubs.Devices
{
    /// <summary>
    /// Rescans the simulated devices every 250 ms and reports what changed since the previous scan,
    /// removals first: a device attached then that is gone, shows another instance id or has
    /// rebooted since raises UsbHidDeviceRemoved, and a HID device attached now that was not
    /// attached then, shows another instance id or has rebooted since raises UsbHidDeviceAdded.
    /// So a late scan still reports a reboot that the device is already back from.
    /// </summary>
    public class SimulatedUsbDeviceScanner : IUsbDeviceScanner
    {
        private readonly VendorId vendorId;
        private readonly object gate = new object();
        private readonly Dictionary<string, int> reboots = new Dictionary<string, int>();
        private Dictionary<string, UsbDeviceInfo> attached = new Dictionary<string, UsbDeviceInfo>();
        private Timer timer;

        public SimulatedUsbDeviceScanner(VendorId vendorId)
        {
            this.vendorId = vendorId;
        }

        public event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceAdded;

        public event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceRemoved;

        public IEnumerable<IUsbDevice> AttachedUsbDevices
        {
            get
            {
                lock (gate)
                {
                    return attached.Values.ToList();
                }
            }
        }

        public Task StartAsync()
        {
            Scan(out _, out _);
            timer = new Timer(_ => Rescan(), null, 250, Timeout.Infinite);
            return Task.CompletedTask;
        }

        private void Rescan()
        {
            try
            {
                Scan(out List<UsbDeviceInfo> removed, out List<UsbDeviceInfo> arrived);
                foreach (UsbDeviceInfo device in removed)
                {
                    UsbHidDeviceRemoved?.Invoke(this, new UsbHidDeviceEventArgs(device));
                }

                foreach (UsbHidDeviceInfo device in arrived.OfType<UsbHidDeviceInfo>())
                {
                    UsbHidDeviceAdded?.Invoke(this, new UsbHidDeviceEventArgs(device));
                }
            }
            catch (Exception)
            {
                // The file may be in the middle of a rewrite; the next scan reads it again.
            }
            finally
            {
                timer.Change(250, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Records the devices attached now and how often each device has rebooted, and gives the
        /// devices that left since the previous scan and those that arrived.
        /// </summary>
        private void Scan(out List<UsbDeviceInfo> removed, out List<UsbDeviceInfo> arrived)
        {
            List<SimulatedDevice> devices = SimulatedDeviceList.Load();
            HashSet<string> rebooted = new HashSet<string>();
            Dictionary<string, UsbDeviceInfo> now = new Dictionary<string, UsbDeviceInfo>();
            foreach (SimulatedDevice device in devices)
            {
                string key = Key(device);
                if (reboots.TryGetValue(key, out int seen) && seen != device.Reboots)
                {
                    rebooted.Add(key);
                }

                reboots[key] = device.Reboots;
                UsbDeviceInfo info = device.IsAttached ? device.ToUsbDeviceInfo() : null;
                if (info?.VendorId == vendorId)
                {
                    now[key] = info;
                }
            }

            lock (gate)
            {
                Dictionary<string, UsbDeviceInfo> before = attached;
                removed = before.Where(b => rebooted.Contains(b.Key) || !Same(now, b)).Select(b => b.Value).ToList();
                arrived = now.Where(n => rebooted.Contains(n.Key) || !Same(before, n)).Select(n => n.Value).ToList();
                attached = now;
            }
        }

        private static string Key(SimulatedDevice device) => $"{device.VendorId} {device.ProductId} {device.SerialNumber}";

        private static bool Same(Dictionary<string, UsbDeviceInfo> devices, KeyValuePair<string, UsbDeviceInfo> device)
        {
            return devices.TryGetValue(device.Key, out UsbDeviceInfo other) && other.DeviceInstanceId.Equals(device.Value.DeviceInstanceId);
        }
    }
}
