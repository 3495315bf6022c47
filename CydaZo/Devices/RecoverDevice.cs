/*
 * Wraps a RecoverableDevice as an IUpdateableDevice using fixed values in place of device queries:
 * version Unknown, serial Invalid, no GN protocol support and address GN_NO. Only
 * GetFirmwareUpdater does real work, passing the device and file to the factory. Both version
 * checks are answered so that they never stop a recovery update.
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
    public class RecoverDevice : IUpdateableDevice, IDisposable
    {
        private readonly RecoverableDevice device;
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;
        /// <summary>
        /// The factory defaults to null but is required by GetFirmwareUpdater.
        /// </summary>
        public RecoverDevice(RecoverableDevice device, IFirmwareUpdaterFactory firmwareUpdaterFactory = null)
        {
            this.device = device;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public RecoverableDevice Device => device;

        public string Name { get => device.ToString(); }

        public bool AllowFirmwareDowngrade => false;

        public bool OtaUpdate { get => false; }

        public bool UsbOtaUpdate => false;

        public ProductId FirmwareUpdateModeProductId => device.FirmwareUpdateModeProductId;

        public bool MustBeDockedInCradleAfterFwUpdate => false;

        public bool MustBePowerCycledAfterFirmwareUpdate => device.MustBePowerCycledAfterFirmwareUpdate;

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId => device.FirmwareUpdateProtocolId;

        public bool HasGnProtocolSupport => false;

        public FirmwareVersion FirmwareVersion => FirmwareVersion.Unknown;

        public byte GnpAddress => (byte)Address.GN_NO;

        public bool IsRecovery => true;

        /// <summary>
        /// The wrapped RecoverableDevice is not released here.
        /// </summary>
        public void Dispose()
        {

        }

        public IFirmwareUpdater GetFirmwareUpdater(string firmwareFile)
        {
            return firmwareUpdaterFactory.GetFirmwareUpdater(device, firmwareFile);
        }
        public SerialNumber GetSerialNumber()
        {
            return SerialNumber.Invalid;
        }
        /// <summary>
        /// Accepts every version, so constraints never block recovery, even though
        /// AllowFirmwareDowngrade reports false.
        /// </summary>
        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            return true;
        }

        /// <summary>
        /// Always false, so the minimum-version check never blocks recovery.
        /// </summary>
        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            return false;
        }
    }
}
