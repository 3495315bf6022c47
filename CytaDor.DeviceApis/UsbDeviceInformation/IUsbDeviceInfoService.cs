using System.Collections.Generic;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// Lists the devices attached right now.
    /// </summary>
    public interface IUsbDeviceInfoService
    {
        /// <summary>
        /// The attached HID devices of one vendor.
        /// </summary>
        IEnumerable<UsbHidDeviceInfo> GetAttachedHidDevices(VendorId vendorId);

        /// <summary>
        /// Every attached USB device of one vendor, HID or not (a device in firmware update mode
        /// is usually not HID).
        /// </summary>
        IEnumerable<UsbDeviceInfo> GetAttachedUsbDevices(VendorId vendorId);
    }
}
