/*
 * Version and device-identity helpers. One pads a two-part version to three parts. The other
 * replaces the reported USB product ID with the one the device returns over GN protocol, and opens
 * and closes its own connections to do so.
 */
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.DeviceApis.GnProtocol.UsbHid;
using CytaDor.DeviceApis.GnProtocol;
using CydaZo.GnProtocolCommands;
using Microsoft.Extensions.Logging;

namespace CydaZo.Helpers
{
    class DeviceHelper
    {
        /// <summary>
        /// Fills a missing Build with 0, so 4.4 becomes 4.4.0; a version that already has a Build
        /// is returned as the same instance, with any Revision kept.
        /// </summary>
        public static Version GetVersionWithThreeComponents(Version originalVersion)
        {
            var updatedVersion = originalVersion;
            if (originalVersion.Build < 0)
            {
                updatedVersion = new Version(originalVersion.Major, originalVersion.Minor, 0);
            }
            return updatedVersion;
        }

        public static UsbHidDeviceInfo GetDeviceInfoWithRealUsbProductId(ILogger logger, UsbHidDeviceInfo deviceInfo)
        {
            // Stays the reported one when the device has no GN protocol support, so such a device
            // is returned unchanged.
            var usbProductId = deviceInfo.ProductId.Value;

            // The HID device and the protocol wrapper are both released in finally blocks, so an
            // exception from the PID read still closes them before it propagates to the caller.
            var device = new UsbHidDevice(logger, deviceInfo);
            try
            {
                if (device.HasGnProtocolSupport)
                {
                    var gnp = new GnProtocolOverUsbHid(logger, device);
                    try
                    {
                        usbProductId = GnpIdentPid.Read(gnp, Address.BASE); // The deviceInfo supplied on macOS contains a fake PID of 0
                    }
                    finally
                    {
                        gnp.Dispose();
                    }
                }
            }
            finally
            {
                device.Dispose();
            }

            // A new info object is built only when the PIDs differ. Vendor ID, serial number,
            // name, firmware version and top-level collections are carried over unchanged.
            if (usbProductId != deviceInfo.ProductId.Value)
            {
                return new UsbHidDeviceInfo(
                    new UsbDeviceInstanceId(deviceInfo.VendorId, new ProductId(usbProductId), deviceInfo.SerialNumber),
                    deviceInfo.Name,
                    deviceInfo.FirmwareVersion,
                    deviceInfo.TopLevelCollections
                );
            }

            return deviceInfo;
        }
    }
}
