using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Knows the product ids of the wireless dongles, the devices that can have a headset paired
    /// to them.
    /// </summary>
    public static class DongleContainer
    {
        private static readonly HashSet<int> dongleProductIds = new HashSet<int> { 0x245D };

        public static bool IsDongle(UsbHidDeviceInfo device)
        {
            return device.VendorId == VendorId.Fenlario && dongleProductIds.Contains(device.ProductId.Value);
        }
    }
}
