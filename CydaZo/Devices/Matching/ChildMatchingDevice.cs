/*
 * Presents a headset reached through a dongle as a MatchingDevice. Identity, serial number,
 * firmware version and busy state are read from the dongle at the HS1 address. Name, DFU product
 * id and update protocol come from the child over-the-air adapter. For an update, both adapters
 * are handed to an OtaUpdatableDevice.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.GnProtocolCommands;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// A headset paired to a dongle and updated over the air through it. Its identity is read from
    /// the dongle at the HS1 address.
    /// </summary>
    public class ChildMatchingDevice : MatchingDevice, IGnpDevice, IDeviceInfo
    {
        private readonly FwuDevice dongle;
        private readonly FwuOtaDevice child;
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;
        /// <summary>
        /// Cache for SerialNumber; filled on first read only when the dongle returns a non-null
        /// value.
        /// </summary>
        private SerialNumber serialNumber;

        public ChildMatchingDevice(FwuDevice dongle, FwuOtaDevice child, IFirmwareUpdaterFactory firmwareUpdaterFactory)
        {
            this.dongle = dongle;
            this.child = child;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public override bool IsBusy
        {
            get
            {
                // A GnpNackException from the dongle is reported as not busy rather than passed to
                // the caller.
                try { return dongle.IsBusy(); }
                catch (GnpNackException) { return false; }
            }
        }

        public override SerialNumber SerialNumber => serialNumber ??= dongle.GetSerialNumber((int)Address.HS1);
        public override string Name => child.Name;
        public override VendorId VendorId => VendorId.Fenlario;
        /// <summary>
        /// Not cached: every read sends a new request to the dongle.
        /// </summary>
        public override ProductId ProductId => new ProductId(GnpIdentPid.Read(dongle.GnProtocolHandler, Address.HS1));
        public override DeviceInstanceId DeviceInstanceId => dongle.DeviceInstanceId;
        public override ProductId DfuProductId => child.FirmwareUpdateModeProductId;
        /// <summary>
        /// Read afresh on each access, so the value follows any update in progress.
        /// </summary>
        public override FirmwareVersion FirmwareVersion => dongle.GetFirmwareVersion((int)Address.HS1);
        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds =>
            new List<FirmwareUpdateProtocolId> { child.FirmwareUpdateProtocolId };

        /// <summary>
        /// Accepts any IGnpDevice with an equal serial number, including devices of other classes;
        /// SerialNumber's == operator decides what "equal" means.
        /// </summary>
        public override bool Equals(MatchingDevice other)
        {
            return other is IGnpDevice gnpDevice && SerialNumber == gnpDevice.SerialNumber;
        }

        internal override IUpdateableDevice GetUpdatableDevice()
        {
            return new OtaUpdatableDevice(child, dongle, firmwareUpdaterFactory);
        }
    }
}
