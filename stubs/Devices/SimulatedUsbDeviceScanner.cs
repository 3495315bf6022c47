// Stand-in for USB hot-plug notification by the operating system: watches the simulated device
// file and reports HID devices that arrive.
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
    /// Rescans the simulated devices every 250 ms; a HID device that was not attached at the
    /// previous scan raises UsbHidDeviceAdded, and a device attached then but not now
    /// UsbHidDeviceRemoved.
    /// </summary>
    public class SimulatedUsbDeviceScanner : IUsbDeviceScanner
    {
        private readonly VendorId vendorId;
        private readonly object gate = new object();
        private List<UsbDeviceInfo> attached = new List<UsbDeviceInfo>();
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
                    return attached.ToList();
                }
            }
        }

        public Task StartAsync()
        {
            Scan();
            timer = new Timer(_ => Rescan(), null, 250, Timeout.Infinite);
            return Task.CompletedTask;
        }

        private void Rescan()
        {
            try
            {
                List<UsbDeviceInfo> before = attached;
                foreach (UsbHidDeviceInfo device in Scan().OfType<UsbHidDeviceInfo>())
                {
                    UsbHidDeviceAdded?.Invoke(this, new UsbHidDeviceEventArgs(device));
                }

                foreach (UsbDeviceInfo device in before.Where(d => !attached.Any(a => a.DeviceInstanceId.Equals(d.DeviceInstanceId))))
                {
                    UsbHidDeviceRemoved?.Invoke(this, new UsbHidDeviceEventArgs(device));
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
        /// Records the devices attached now and returns those that were not attached before.
        /// </summary>
        private List<UsbDeviceInfo> Scan()
        {
            List<UsbDeviceInfo> now = new SimulatedUsbDeviceInfoService().GetAttachedUsbDevices(vendorId).ToList();
            lock (gate)
            {
                List<UsbDeviceInfo> arrived = now.Where(d => !attached.Any(a => a.DeviceInstanceId.Equals(d.DeviceInstanceId))).ToList();
                attached = now;
                return arrived;
            }
        }
    }
}
