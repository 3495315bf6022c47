/*
 * Represents a known DFU-compatible USB device as a recoverable match candidate. It reports an
 * invalid serial number and an unknown firmware version, and it updates through a RecoverDevice
 * wrapper.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    public class RecoverableMatchingDevice : MatchingDevice, IDeviceInfo
    {
        private readonly UsbDeviceInfo deviceInfo;
        private readonly RecoverableDevice recoverableDevice;

        public RecoverableMatchingDevice(UsbDeviceInfo deviceInfo, RecoverableDevice recoverableDevice)
        {
            this.deviceInfo = deviceInfo;
            this.recoverableDevice = recoverableDevice;
        }

        public override bool IsBusy => false;
        public override string Name => "Device in firmware update mode.";
        public override VendorId VendorId  => deviceInfo.VendorId;
        public override ProductId ProductId => deviceInfo.ProductId;
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;
        public override ProductId DfuProductId => deviceInfo.ProductId;
        /// <summary>
        /// The serial is always invalid, so these entries group with any others whose serial equals
        /// SerialNumber.Invalid.
        /// </summary>
        public override SerialNumber SerialNumber => SerialNumber.Invalid;
        public override FirmwareVersion FirmwareVersion => FirmwareVersion.Unknown;

        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds =>
            new List<FirmwareUpdateProtocolId> { recoverableDevice.FirmwareUpdateProtocolId };

        /// <summary>
        /// Equality ignores the other entry's type: any MatchingDevice with the same vendor and
        /// product ID matches, and the repository uses this to drop duplicates.
        /// </summary>
        public override bool Equals(MatchingDevice other)
        {
            return other != null && 
                   VendorId == other.VendorId && ProductId == other.ProductId;
        }

        internal override IUpdateableDevice GetUpdatableDevice()
        {
            // A new RecoverDevice wraps the same recoverable device on each call.
            return new RecoverDevice(recoverableDevice);
        }
    }
}
