using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Names the device that arrived; for a HID arrival it is a UsbHidDeviceInfo.
    /// </summary>
    public class UsbHidDeviceEventArgs : EventArgs
    {
        public UsbHidDeviceEventArgs(UsbDeviceInfo device)
        {
            Device = device;
        }

        public UsbDeviceInfo Device { get; }
    }
}
