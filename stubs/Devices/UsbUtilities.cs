// Stand-in for the operating system's USB device list and driver installer, as the firmware
// updaters ask them: over the simulated devices.
using System.Linq;
using Stubs.Devices;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Asks whether a device is attached, and whether a driver is being installed.
    /// </summary>
    public static class UsbUtilities
    {
        /// <summary>
        /// True when a simulated device shows these ids now (in the mode it is in).
        /// </summary>
        public static bool IsUsbDevicePresent(int vendorId, int productId)
        {
            return SimulatedDeviceList.Load().Any(d => d.IsAttached && d.InstanceId.VendorId.Value == vendorId && d.InstanceId.ProductId.Value == productId);
        }

        /// <summary>
        /// The simulated machine has every driver, so no installation is ever in progress.
        /// </summary>
        public static bool IsDriverInstallationInProgress()
        {
            return false;
        }
    }
}
