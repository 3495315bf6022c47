/*
 * Holds one opened dongle: its device description, HID device, protocol handler and current child,
 * kept as one entry of the scanner's list.
 */
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;

namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    internal class DongleInfo
    {
        /// <summary>
        /// Null while no child is known; the scanner sets and clears it under its list lock.
        /// </summary>
        public InternalChildInfo ChildInfo { get; set; }

        public UsbHidDeviceInfo DeviceInfo { get; }

        public IUsbHidDevice HidDevice { get; }

        public IGnProtocol GnProtocol { get; }

        public DongleInfo(UsbHidDeviceInfo deviceInfo, IUsbHidDevice hidDevice, IGnProtocol gnProtocol)
        {
            DeviceInfo = deviceInfo;
            HidDevice = hidDevice;
            GnProtocol = gnProtocol;
        }
    }
}
