// Stand-in for the USB mass-storage copy library: finds the drive of a device by serial number,
// among the simulated devices.
using System.Linq;
using Stubs.Devices;

namespace MassStorageFirmwareUpdate
{
    /// <summary>
    /// Finds the mass-storage drive a simulated device shows in massStorage mode.
    /// </summary>
    public static class UsbMassStorageDeviceScanner
    {
        /// <summary>
        /// The drive of the attached device whose USB serial number contains the given one; null
        /// when no such device shows a drive.
        /// </summary>
        public static IMassStorageDevice Scan(string serialNumber)
        {
            return SimulatedDeviceList.Load().Any(d => IsDriveOf(d, serialNumber)) ? new SimulatedMassStorageDevice(serialNumber) : null;
        }

        internal static bool IsDriveOf(SimulatedDevice device, string serialNumber)
        {
            return device.IsAttached && device.Mode == SimulatedFileUpdate.MassStorageMode && device.SerialNumber.Contains(serialNumber);
        }
    }
}
