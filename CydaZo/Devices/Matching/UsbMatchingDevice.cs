/*
 * Wraps a normal-mode firmware update device and its HID information as a match candidate. Busy
 * state, serial number and alternative firmware update protocols are read from the device only
 * when the HID information says Gn protocol is supported. Otherwise the device is never busy, has
 * an invalid serial number and offers only its primary protocol.
 */
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    public class UsbMatchingDevice : MatchingDevice, IGnpDevice, IDeviceInfo
    {
        private readonly FwuDevice device;
        private readonly UsbHidDeviceInfo deviceInfo;
        /// <summary>
        /// Cached after the first query.
        /// </summary>
        private SerialNumber serialNumber;

        public UsbMatchingDevice(FwuDevice device, UsbHidDeviceInfo deviceInfo)
        {
            this.device = device;
            this.deviceInfo = deviceInfo;
        }

        public override bool IsBusy
        {
            get
            {
                var isBusy = false;
                // A GnpNackException counts as not busy, and the camera is asked only when the
                // device itself reports it is not busy.
                if (deviceInfo.IsGnProtocolSupported)
                {
                    try { isBusy = device.IsBusy(); }
                    catch (GnpNackException) { }

                    if (!isBusy)
                    {
                        try { isBusy = device.IsCameraBusy(); }
                        catch (GnpNackException) { }
                    }
                }
                return isBusy;
            }
        }

        public override SerialNumber SerialNumber
        {
            get
            {
                if (!deviceInfo.IsGnProtocolSupported) return SerialNumber.Invalid;
                // Read from the device at its primary Gn address on first access and cached for
                // later reads.
                return serialNumber ?? (serialNumber = device.GetSerialNumber((int)device.PrimaryGnpAddress));
            }
        }
        public override VendorId VendorId => deviceInfo.VendorId;
        public override ProductId ProductId => deviceInfo.ProductId;
        public override string Name => deviceInfo.Name;
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;
        public override ProductId DfuProductId => device.FirmwareUpdateModeProductId;

        public override FirmwareVersion FirmwareVersion =>
            device.FirmwareVersion;

        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds 
        {
            get
            {
                // The primary protocol always comes first; reported alternatives are appended only
                // if AlternativeFirmwareUpdateProtocolIds also lists them, so a protocol that is
                // reported but not listed is dropped.
                var protocols = new List<FirmwareUpdateProtocolId>
                {
                    device.FirmwareUpdateProtocolId
                };

                if (deviceInfo.IsGnProtocolSupported)
                {
                    var alternativeProtocols = device.GetFirmwareUpdateProtocols(device.PrimaryGnpAddress);
                    protocols.AddRange(alternativeProtocols.Where(protocol =>
                        device.AlternativeFirmwareUpdateProtocolIds.Contains(protocol)));
                }

                return protocols;
            }
        }

        public override string ToString()
        {
            return deviceInfo.Name;
        }

        public override bool Equals(MatchingDevice other)
        {
            return Equals(other as IGnpDevice); 
        }

        public bool Equals(IGnpDevice other)
        {
            // Equality needs this device to support Gn protocol and the other entry to implement
            // IGnpDevice with an equal serial number, so two devices without Gn protocol never
            // match.
            return other != null && 
                   deviceInfo.IsGnProtocolSupported &&
                    SerialNumber == other.SerialNumber;
        }

        internal override IUpdateableDevice GetUpdatableDevice()
        {
            return new UsbUpdatableDevice(device);
        }
    }
}
