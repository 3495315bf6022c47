/*
 * Represents a HID device with a MotionOffice product ID, for which creating a firmware update
 * device failed, as a recoverable match candidate. It keeps the HID serial number, takes its name
 * from the recoverable device, reports an unknown firmware version and updates through a
 * RecoverDevice wrapper.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    public class RecoverableMotionOffice : MatchingDevice, IDeviceInfo
    {
        private readonly UsbHidDeviceInfo deviceInfo;
        private readonly RecoverableDevice recoverableDevice;

        public RecoverableMotionOffice(UsbHidDeviceInfo deviceInfo, RecoverableDevice recoverableDevice)
        {
            this.deviceInfo = deviceInfo;
            this.recoverableDevice = recoverableDevice;
        }

        public override bool IsBusy => false;
        public override string Name => recoverableDevice.Name;
        public override VendorId VendorId  => deviceInfo.VendorId;
        public override ProductId ProductId => deviceInfo.ProductId;
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;
        /// <summary>
        /// Reports its own product ID as the firmware update mode product ID.
        /// </summary>
        public override ProductId DfuProductId => ProductId;
        public override SerialNumber SerialNumber => deviceInfo.SerialNumber;
        public override FirmwareVersion FirmwareVersion => FirmwareVersion.Unknown;

        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds =>
            new List<FirmwareUpdateProtocolId> { recoverableDevice.FirmwareUpdateProtocolId };

        /// <summary>
        /// Entries that do not implement IDeviceInfo, such as PanaCastMatchingDevice, never compare
        /// equal; otherwise vendor and product ID must match.
        /// </summary>
        public override bool Equals(MatchingDevice other)
        {
            return Equals(other as IDeviceInfo);
        }

        public bool Equals(IDeviceInfo other)
        {
            return other != null && VendorId == other.VendorId && ProductId == other.ProductId;
        }
        
        internal override IUpdateableDevice GetUpdatableDevice()
        {
            // Each call returns a new wrapper.
            return new RecoverDevice(recoverableDevice);
        }
    }
}
