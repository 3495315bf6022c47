// Stand-in for one attached USB device: what USB enumeration shows of it, and how it answers the
// GN protocol packets and HID reports sent to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace Stubs.Devices
{
    /// <summary>
    /// One device of the data file. Ids are written "0x245D"; mode is "normal", "dfu",
    /// "massStorage" or "update". In DFU mode the device enumerates as a plain USB device with its
    /// DFU product id and speaks no GN protocol; in the last two (see SimulatedFileUpdate) it keeps
    /// its HID collections and GN protocol but enumerates with its DFU product id. A device reached
    /// through another one (ReachedThrough, a desk hub) answers at its GN protocol address there in
    /// normal mode, and enumerates on its own only in DFU mode, as a HID device (it updates over
    /// HID).
    /// </summary>
    public class SimulatedDevice
    {
        private static readonly TimeSpan RebootTime = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The DECT command: its production test (subcommand 3) 48, the bandgap test sent before a
        /// Sitel bootloader update, is answered with the test's bytes.
        /// </summary>
        private const byte DectCommand = 0x10;

        /// <summary>
        /// The IDENT reads of the language and tune packs, which the library names no value for.
        /// </summary>
        private static readonly Dictionary<byte, string> PackReads = new Dictionary<byte, string>
        {
            [0x06] = "LANGUAGE_PACK_VERSION", [0x07] = "LANGUAGE_PACK_REGION", [0x21] = "TUNE_PACK_VERSION", [0x22] = "TUNE_PACK_REGION"
        };

        public string Name { get; set; }

        public string VendorId { get; set; }

        public string ProductId { get; set; }

        public string DfuProductId { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string Mode { get; set; }

        /// <summary>
        /// For a camera: whether it streams now.
        /// </summary>
        public bool Streaming { get; set; }

        /// <summary>
        /// Until when (UTC) it is off USB while it reboots (a camera after taking a firmware image).
        /// </summary>
        public DateTime? RebootingUntil { get; set; }

        /// <summary>
        /// How often it has rebooted; the hot-plug stand-in reports each reboot.
        /// </summary>
        public int Reboots { get; set; }

        /// <summary>
        /// The version of the firmware image copied onto its mass-storage drive, until it has
        /// programmed itself with it.
        /// </summary>
        public string CopiedFirmwareVersion { get; set; }

        /// <summary>
        /// The HID top level collections in normal mode; none makes a plain USB device.
        /// </summary>
        public List<SimulatedCollection> Collections { get; set; }

        /// <summary>
        /// The GN protocol nodes by address name (BASE, HS1, DESK_HUB).
        /// </summary>
        public Dictionary<string, SimulatedGnpNode> Gnp { get; set; }

        /// <summary>
        /// The serial number of the device this one is reached through.
        /// </summary>
        public string ReachedThrough { get; set; }

        [JsonIgnore]
        public bool IsInDfuMode => string.Equals(Mode, "dfu", StringComparison.OrdinalIgnoreCase);

        [JsonIgnore]
        public bool IsAttached => (ReachedThrough == null || IsInDfuMode) && !(RebootingUntil > DateTime.UtcNow);

        [JsonIgnore]
        public bool IsHid => IsAttached && (ReachedThrough == null ? !IsInDfuMode : IsInDfuMode) && Collections?.Count > 0;

        [JsonIgnore]
        public UsbDeviceInstanceId InstanceId => new UsbDeviceInstanceId(
            new VendorId(ParseId(VendorId)),
            new ProductId(ParseId(IsInDfuMode || SimulatedFileUpdate.IsUpdating(this) ? DfuProductId : ProductId)),
            CytaDor.DeviceApis.UsbDeviceInformation.SerialNumber.Parse(SerialNumber));

        public UsbDeviceInfo ToUsbDeviceInfo()
        {
            if (!IsHid)
            {
                return new UsbDeviceInfo(InstanceId);
            }

            return new UsbHidDeviceInfo(
                InstanceId,
                Name,
                string.IsNullOrEmpty(FirmwareVersion) ? CytaDor.DeviceApis.UsbDeviceInformation.FirmwareVersion.Unknown : CytaDor.DeviceApis.UsbDeviceInformation.FirmwareVersion.Parse(FirmwareVersion),
                Collections.Select(c => new UsbHidDeviceInterfaceInfo(ParseId(c.MainUsagePage), c.GnProtocol)).ToList());
        }

        public SimulatedCollection FindCollection(int mainUsagePage)
        {
            return Collections?.FirstOrDefault(c => ParseId(c.MainUsagePage) == mainUsagePage);
        }

        /// <summary>
        /// The device that answers at the address: one reached through this device there, else
        /// this device.
        /// </summary>
        public SimulatedDevice Reach(IEnumerable<SimulatedDevice> devices, Address address)
        {
            return devices.FirstOrDefault(d => d.ReachedThrough == SerialNumber && !d.IsInDfuMode && d.Gnp?.ContainsKey(address.ToString()) == true) ?? this;
        }

        /// <summary>
        /// Answers a GN protocol packet: the reply payload (the echoed subcommand, then the value),
        /// or null for a NACK. An address without a node, a request the node does not list in
        /// Supports, or one without a value NACKs. A DFU command without subcommand, or with
        /// FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING, at a node that supports ENTER_FWU_MODE puts
        /// the device in DFU mode; a reboot reset (RESET) makes it leave USB for a moment; the DFU
        /// update from a file (FIRMWARE_UPDATE_FROM_FILE) is SimulatedFileUpdate's. The over the air
        /// commands and the battery level go to SimulatedOtaTarget; event packets the device sends
        /// back are added to events.
        /// </summary>
        public byte[] Answer(Address address, byte command, byte[] payload, List<GnpPacket> events, out bool stateChanged)
        {
            stateChanged = false;
            if (Gnp == null || !Gnp.TryGetValue(address.ToString(), out SimulatedGnpNode node))
            {
                return null;
            }

            if (command == SimulatedOtaTarget.FwuCommand || command == SimulatedOtaTarget.BatteryCommand)
            {
                return SimulatedOtaTarget.Answer(this, node, command, payload, events, out stateChanged);
            }

            if (command == Subcommand.DfuCommand && node.Supports.Contains("ENTER_FWU_MODE")
                && (payload.Length == 0 || payload[0] == (byte)DFUSubcommand.FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING))
            {
                Mode = "dfu";
                stateChanged = true;
                return payload;
            }

            if (payload.Length == 0)
            {
                return null;
            }

            byte subcommand = payload[0];
            if (command == (byte)GnpProp.Reset && subcommand == (byte)ResetType.Reboot && node.Supports.Contains("RESET"))
            {
                Reboot();
                stateChanged = true;
                return Array.Empty<byte>();
            }

            if (command == Subcommand.DfuCommand && subcommand == SimulatedFileUpdate.FromFile && node.Supports.Contains("FIRMWARE_UPDATE_FROM_FILE"))
            {
                return SimulatedFileUpdate.Answer(this, payload, out stateChanged);
            }

            string request = command switch
            {
                Subcommand.IdentCommand => Enum.GetName(typeof(IDENTSubcommand), subcommand) ?? PackReads.GetValueOrDefault(subcommand),
                Subcommand.StatusCommand => Enum.GetName(typeof(STATUSSubcommand), subcommand),
                DectCommand when subcommand == 3 && payload.Length > 1 && payload[1] == 48 => "TEST_BANDGAP",
                _ => null
            };

            if (request == null || !node.Supports.Contains(request))
            {
                return null;
            }

            byte[] value = request switch
            {
                "NAME" => Text(Encoding.UTF8, node.Name ?? Name),
                "ID" => Text(Encoding.ASCII, node.SerialNumber ?? SerialNumber),
                "VERSION" => Text(Encoding.ASCII, node.FirmwareVersion ?? FirmwareVersion),
                "PID" => LittleEndian(node.ProductId ?? ProductId),
                "DFU_PID" => LittleEndian(node.DfuProductId ?? DfuProductId),
                "FWU_PROTOCOL" => node.FwuProtocols?.Select(id => (byte)id).ToArray(),
                "TYPE" => Hex(node.DeviceType),
                "VERSION_REQ" => Hex(node.VersionReq),
                "LANGUAGE_PACK_REGION" => Region(node.LanguagePackRegion),
                "LANGUAGE_PACK_VERSION" => Text(Encoding.ASCII, node.LanguagePackVersion),
                "TUNE_PACK_REGION" => Region(node.TunePackRegion),
                "TUNE_PACK_VERSION" => Text(Encoding.ASCII, node.TunePackVersion),
                "USB_STATE" => new byte[] { (byte)(node.Busy ? 0x04 : 0x00) },
                "VIDEO_CAMERA" => new byte[] { (byte)(node.CameraBusy ? 1 : 0) },
                "TEST_BANDGAP" => payload.Skip(1).ToArray(),
                _ => null
            };

            return value == null ? null : new[] { subcommand }.Concat(value).ToArray();
        }

        /// <summary>
        /// Leaves USB and comes back a moment later, or after the given time.
        /// </summary>
        public void Reboot(TimeSpan? time = null)
        {
            RebootingUntil = DateTime.UtcNow + (time ?? RebootTime);
            Reboots++;
        }

        public static int ParseId(string id)
        {
            return int.Parse(id.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? id.Substring(2) : id, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        private static byte[] Text(Encoding encoding, string text) => text == null ? null : encoding.GetBytes(text);

        private static byte[] Region(int? region) => region == null ? null : new[] { (byte)region };

        private static byte[] LittleEndian(string id)
        {
            if (id == null)
            {
                return null;
            }

            int value = ParseId(id);
            return new[] { (byte)(value & 0xFF), (byte)(value >> 8) };
        }

        private static byte[] Hex(string bytes)
        {
            return bytes?.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(b => byte.Parse(b, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
