/*
 * Adapts an FwuDevice attached directly over USB to IUpdateableDevice. Most members forward to
 * that device. Serial reads use its primary GNP address, the same value GnpAddress reports. The
 * firmware update protocol id chooses the updater: DranebexUsbOta devices get a USB over-the-air
 * updater, all others the plain one. Dispose disposes the wrapped device.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.Helpers;

namespace CydaZo.Devices
{
    public class UsbUpdatableDevice : IUpdateableDevice, IDisposable
    {
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;

        /// <summary>
        /// The factory defaults to null but is required by GetFirmwareUpdater.
        /// </summary>
        public UsbUpdatableDevice(FwuDevice device, IFirmwareUpdaterFactory firmwareUpdaterFactory = null)
        {
            FwuDevice = device;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public FwuDevice FwuDevice { get; }


        public string Name { get => FwuDevice.ToString(); }
        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId => FwuDevice.FirmwareUpdateProtocolId;
        public ProductId FirmwareUpdateModeProductId => FwuDevice.FirmwareUpdateModeProductId;
        public FirmwareVersion FirmwareVersion => FwuDevice.FirmwareVersion;
        public bool HasGnProtocolSupport => FwuDevice.HasGnProtocolSupport;
        public bool MustBePowerCycledAfterFirmwareUpdate => FwuDevice.MustBePowerCycledAfterFirmwareUpdate;

        public IFirmwareUpdater GetFirmwareUpdater(string firmwareFile)
        {
            FirmwareUpdaterFactory.ReturnCode code;
            // The USB over-the-air updater is keyed by the device's update-mode product id.
            if (FwuDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.DranebexUsbOta)
            {
                // The out code is not inspected; the factory's result is returned as it is.
                return this.firmwareUpdaterFactory.GetUsbOverTheAirFirmwareUpdater(this.FwuDevice, firmwareFile, this.FwuDevice.FirmwareUpdateModeProductId.Value, out code);
            }
            return this.firmwareUpdaterFactory.GetFirmwareUpdater(this.FwuDevice, firmwareFile);
        }

        public bool OtaUpdate => false;

        /// <summary>
        /// True exactly when GetFirmwareUpdater takes the USB over-the-air branch, while OtaUpdate
        /// stays false.
        /// </summary>
        public bool UsbOtaUpdate => FwuDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.DranebexUsbOta;

        public bool AllowFirmwareDowngrade
        {
            get
            {
                // Downgrade is allowed only when the device has neither a dockable headset nor a
                // second GNP address. For example, HasDockableHeadset true gives false regardless
                // of the address.
                return !FwuDevice.HasDockableHeadset && !FwuDevice.HasGnpAddress2;
            }
        }
        public bool MustBeDockedInCradleAfterFwUpdate
        {
            get
            {
                return FwuDevice.MustBeDockedInCradleAfterFirmwareUpdate;
            }
        }
        public byte GnpAddress => (byte)FwuDevice.PrimaryGnpAddress;
        public bool IsRecovery => false;

        public void Dispose()
        {
            FwuDevice.Dispose();
        }
        public SerialNumber GetSerialNumber()
        {
            return FwuDevice.GetSerialNumber((int)FwuDevice.PrimaryGnpAddress);
        }
        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            // Passes the device's own normal-mode product id and OtaUpdate false to the constraint
            // check.
            return fwVersionConstraints.IsFirmwareDowngradeAllowed(FwuDevice, newVersion, FwuDevice.NormalModeProductId.Value, OtaUpdate);
        }

        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            // Reads the version from the wrapped device for the minimum-version check.
            return FwVersionConstraints.IsCurrentFwVersionBelowRequiredMinimumForUpdate(FwuDevice.NormalModeProductId.Value, FwuDevice.FirmwareVersion.Version);
        }
    }
}
