using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Follows the attached devices of one vendor. Devices already attached when the scan starts
    /// raise no event; later arrivals of HID devices, and removals, do.
    /// </summary>
    public interface IUsbDeviceScanner
    {
        event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceAdded;

        /// <summary>
        /// Raised when an attached device is gone; Device is what it was attached as.
        /// </summary>
        event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceRemoved;

        /// <summary>
        /// Records the devices attached now before it returns, then follows changes in the
        /// background.
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// The devices attached at the last scan.
        /// </summary>
        IEnumerable<IUsbDevice> AttachedUsbDevices { get; }
    }
}
