using System;
using CydaZo.Devices.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices
{
    /// <summary>
    /// Handles headsets reached through a docking hub and switching hubs into update mode.
    /// Disposing the service releases whatever it holds for talking to hubs.
    /// </summary>
    public interface IHubService : IDisposable
    {
        /// <summary>
        /// Wraps a firmware update device together with its USB HID details as a hub, so it can be
        /// matched like any other device.
        /// </summary>
        MatchingDevice CreateHub(FwuDevice fwuDevice, UsbHidDeviceInfo device);

        /// <summary>
        /// Check if device is a headset attached through a docking hub
        /// </summary>
        bool IsAttachedThroughHub(FwuDevice device);

        /// <summary>
        /// Puts the Hub device into DFU (Device Firmware Upgrade) mode via HID.
        /// After this method returns, the device is expected to have restarted and appear in DFU mode.
        /// </summary>
        /// <param name="fwuDevice">The hub to put into DFU mode.</param>
        /// <returns>The hub in DFU mode as a <see cref="RecoverableDevice"/>; a hub that does not show up in DFU mode throws instead.</returns>
        RecoverableDevice SetHubInDfuMode(FwuDevice fwuDevice);
    }
}
