using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.Helpers;
using System;

namespace CydaZo.Devices
{
    /// <summary>
    /// A device that can receive firmware. Its flags tell the update flow whether a downgrade is
    /// allowed and what must happen once the update is done: docking, a power cycle, or an update
    /// over the air or over USB.
    /// </summary>
    public interface IUpdateableDevice : IDisposable
    {
        string Name { get; }
        bool AllowFirmwareDowngrade { get; }
        /// <summary>
        /// Product ID the device reports while it is in firmware update mode, which differs from
        /// its normal ID.
        /// </summary>
        ProductId FirmwareUpdateModeProductId { get; }
        bool MustBeDockedInCradleAfterFwUpdate { get; }
        bool MustBePowerCycledAfterFirmwareUpdate { get; }
        bool OtaUpdate { get; }
        bool UsbOtaUpdate { get; }
        bool HasGnProtocolSupport { get; }
        SerialNumber GetSerialNumber();
        IFirmwareUpdater GetFirmwareUpdater(string firmwareFile);
        FirmwareVersion FirmwareVersion { get; }
        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }
        /// <summary>
        /// Only meaningful when HasGnProtocolSupport is true.
        /// </summary>
        byte GnpAddress { get; }
        /// <summary>
        /// True when the device is attached in recovery mode rather than running normal firmware.
        /// </summary>
        bool IsRecovery { get; }

        /// <summary>
        /// Checks if the wanted <paramref name="newVersion"/> is an allowed version by
        /// comparing it to the version constraints set in the FwVersionConstraints.xml
        /// file.
        /// </summary>
        /// <param name="fwVersionConstraints">A filled FwVersionConstraints object</param>
        /// <param name="newVersion">      The FW version to compare to the versions in <paramref name="fwVersionConstraints"/></param>
        bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion);

        /// <summary>
        /// Checks if the connected device is below the minimum FW version required for firmware upgrade
        /// </summary>
        bool IsCurrentFwVersionBelowRequiredMinimumForUpdate();
    }
}
