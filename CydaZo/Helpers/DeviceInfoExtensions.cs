/*
 * Finds the first repository entry whose normal or DFU vendor/product ID pair matches a HID
 * device, so the device is recognised in either mode; when nothing matches, FirstOrDefault yields
 * the default value.
 */
using System.Linq;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Helpers
{
    static class DeviceInfoExtensions
    {
        public static Device GetUpdateInfo(this IDeviceFwuInfoRepository repository, UsbHidDeviceInfo hidDevice)
        {
            return repository.FirstOrDefault(d =>
                (d.ProductId == hidDevice.ProductId && d.VendorId == hidDevice.VendorId) ||
                (d.DfuProductId == hidDevice.ProductId && d.DfuVendorId == hidDevice.VendorId));
        }
    }
}
