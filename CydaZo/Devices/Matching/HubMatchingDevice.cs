/*
 * Presents the desk hub behind an attached device as a MatchingDevice. Every hub value is read
 * through the device's FwuDevice at the DESK_HUB address. Vendor id and instance id come from the
 * attached device's USB info. The serial number is the only cached value; the rest are queried on
 * each access. Before an update, the hub service switches the hub into DFU mode.
 */
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.GnProtocolCommands;
using CydaZo.Gnp;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// The desk hub a device is attached through. It is reached through that device at the
    /// DESK_HUB address and is put into DFU mode by the hub service before an update.
    /// </summary>
    public class HubMatchingDevice : MatchingDevice, IGnpDevice
    {
        private readonly FwuDevice fwuDevice;
        private readonly UsbHidDeviceInfo deviceInfo;
        private readonly IHubService hubService;
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;
        private SerialNumber serialNumber;

        public HubMatchingDevice(FwuDevice fwuDevice, UsbHidDeviceInfo deviceInfo, IHubService hubService, IFirmwareUpdaterFactory firmwareUpdaterFactory)
        {
            this.fwuDevice = fwuDevice;
            this.deviceInfo = deviceInfo;
            this.hubService = hubService;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        /// <summary>
        /// Always reports idle; the hub is never queried for a busy state.
        /// </summary>
        public override bool IsBusy => false;
        /// <summary>
        /// Cached after the first non-null read, like the other serial-number caches.
        /// </summary>
        public override SerialNumber SerialNumber => serialNumber ??= fwuDevice.GetSerialNumber((int)Address.DESK_HUB);
        public override string Name => fwuDevice.GetGnpName(Address.DESK_HUB);
        public override VendorId VendorId => deviceInfo.VendorId;
        /// <summary>
        /// Each read sends an identification request to the hub.
        /// </summary>
        public override ProductId ProductId => new ProductId(GnpIdentPid.Read(fwuDevice.GnProtocolHandler, Address.DESK_HUB));
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;
        public override ProductId DfuProductId => new ProductId(fwuDevice.GetDfuPid(Address.DESK_HUB));
        public override FirmwareVersion FirmwareVersion => fwuDevice.GetFirmwareVersion((int)Address.DESK_HUB);
        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds =>
            fwuDevice.GetFirmwareUpdateProtocols(Address.DESK_HUB).ToList();

        /// <summary>
        /// Only another HubMatchingDevice counts as equal, unlike ChildMatchingDevice, which
        /// accepts any IGnpDevice with the same serial.
        /// </summary>
        public override bool Equals(MatchingDevice other)
        {
            return other is HubMatchingDevice && SerialNumber == other.SerialNumber;
        }

        internal override IUpdateableDevice GetUpdatableDevice()
        {
            // Calling this switches the hub into DFU mode at once, so call it only when an update
            // will follow.
            return new RecoverDevice(hubService.SetHubInDfuMode(fwuDevice), firmwareUpdaterFactory);
        }
    }
}
