// Stand-in for USB enumeration by the operating system: lists the simulated devices of the data
// file that are attached now.
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace Stubs.Devices
{
    /// <summary>
    /// Lists the simulated devices as USB enumeration would; a rebooting device is not attached.
    /// </summary>
    public class SimulatedUsbDeviceInfoService : IUsbDeviceInfoService
    {
        public IEnumerable<UsbHidDeviceInfo> GetAttachedHidDevices(VendorId vendorId)
        {
            return GetAttachedUsbDevices(vendorId).OfType<UsbHidDeviceInfo>().ToList();
        }

        public IEnumerable<UsbDeviceInfo> GetAttachedUsbDevices(VendorId vendorId)
        {
            return SimulatedDeviceList.Load().Where(d => d.IsAttached).Select(d => d.ToUsbDeviceInfo()).Where(d => d.VendorId == vendorId).ToList();
        }
    }
}
