/*
 * Represents an attached PanaCast USB device as a match candidate. It is identified by its USB
 * information and serial number. Its firmware version is read once through the PanaCast API and
 * then cached. It offers no firmware update protocols and cannot provide an updatable device.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    public class PanaCastMatchingDevice : MatchingDevice
    {
        public const int PanaCastVendorId = 0x2B93;

        private readonly UsbDeviceInfo device;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private FirmwareVersion firmwareVersion;

        public PanaCastMatchingDevice(UsbDeviceInfo device, IPanaCastApiFactory panaCastApiFactory)
        {
            this.device = device;
            this.panaCastApiFactory = panaCastApiFactory;
        }

        public override bool IsBusy => false;
        public override SerialNumber SerialNumber => device.SerialNumber;
        public override string Name => "Fenlario PanaCast";
        public override VendorId VendorId => device.VendorId;
        public override ProductId ProductId => device.ProductId;
        public override DeviceInstanceId DeviceInstanceId => device.DeviceInstanceId;
        /// <summary>
        /// The firmware update mode product ID is the same as the normal one.
        /// </summary>
        public override ProductId DfuProductId => device.ProductId;

        public override FirmwareVersion FirmwareVersion
        {
            get
            {
                // The first read opens an API instance, asks it for the version of the device with
                // this serial number and disposes it; later reads return the cached value.
                if (firmwareVersion == null)
                { 
                    using (var panaCast = panaCastApiFactory.CreateApi())
                    {
                        var version = panaCast.GetFirmwareVersion(SerialNumber.Value);
                        firmwareVersion = FirmwareVersion.From(version.FirmwareVersion);
                    }
                }
                return firmwareVersion;
            }
        }

        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds => new List<FirmwareUpdateProtocolId>();
        /// <summary>
        /// Only another PanaCastMatchingDevice with an equal serial number counts as equal; any
        /// other type, or null, gives false.
        /// </summary>
        public override bool Equals(MatchingDevice other)
        {
            return Equals(other as PanaCastMatchingDevice);
        }
        
        public bool Equals(PanaCastMatchingDevice other)
        {
            return other != null &&
                   SerialNumber == other.SerialNumber;
        }

        internal override IUpdateableDevice GetUpdatableDevice()
        {
            throw new System.NotSupportedException();
        }
    }
}
