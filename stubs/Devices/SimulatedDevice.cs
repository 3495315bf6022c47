// Stand-in for one attached USB device: what USB enumeration shows of it, and how it answers the
// GN protocol packets and HID reports sent to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace Stubs.Devices
{
    /// <summary>
    /// One device of the data file. Ids are written "0x245D"; mode is "normal" or "dfu". In DFU
    /// mode the device enumerates as a plain USB device with its DFU product id and speaks no GN
    /// protocol.
    /// </summary>
    public class SimulatedDevice
    {
        /// <summary>
        /// The DECT command: its production test (subcommand 3) 48, the bandgap test sent before a
        /// Sitel bootloader update, is answered with the test's bytes.
        /// </summary>
        private const byte DectCommand = 0x10;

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
        /// For a camera: until when (UTC) it reboots after taking a firmware image.
        /// </summary>
        public DateTime? RebootingUntil { get; set; }

        /// <summary>
        /// The HID top level collections in normal mode; none makes a plain USB device.
        /// </summary>
        public List<SimulatedCollection> Collections { get; set; }

        /// <summary>
        /// The GN protocol nodes by address name (BASE, HS1, DESK_HUB).
        /// </summary>
        public Dictionary<string, SimulatedGnpNode> Gnp { get; set; }

        [JsonIgnore]
        public bool IsInDfuMode => string.Equals(Mode, "dfu", StringComparison.OrdinalIgnoreCase);

        [JsonIgnore]
        public bool IsHid => !IsInDfuMode && Collections?.Count > 0;

        [JsonIgnore]
        public UsbDeviceInstanceId InstanceId => new UsbDeviceInstanceId(
            new VendorId(ParseId(VendorId)),
            new ProductId(ParseId(IsInDfuMode ? DfuProductId : ProductId)),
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
        /// Answers a GN protocol packet: the reply payload (the echoed subcommand, then the value),
        /// or null for a NACK. An address without a node, a request the node does not list in
        /// Supports, or one without a value NACKs. A DFU command without subcommand at a node that
        /// supports ENTER_FWU_MODE puts the device in DFU mode.
        /// </summary>
        public byte[] Answer(Address address, byte command, byte[] payload, out bool stateChanged)
        {
            stateChanged = false;
            if (Gnp == null || !Gnp.TryGetValue(address.ToString(), out SimulatedGnpNode node))
            {
                return null;
            }

            if (payload.Length == 0)
            {
                if (command == Subcommand.DfuCommand && node.Supports.Contains("ENTER_FWU_MODE"))
                {
                    Mode = "dfu";
                    stateChanged = true;
                    return Array.Empty<byte>();
                }

                return null;
            }

            byte subcommand = payload[0];
            string request = command switch
            {
                Subcommand.IdentCommand => Enum.GetName(typeof(IDENTSubcommand), subcommand),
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
                "USB_STATE" => new byte[] { (byte)(node.Busy ? 0x04 : 0x00) },
                "VIDEO_CAMERA" => new byte[] { (byte)(node.CameraBusy ? 1 : 0) },
                "TEST_BANDGAP" => payload.Skip(1).ToArray(),
                _ => null
            };

            return value == null ? null : new[] { subcommand }.Concat(value).ToArray();
        }

        public static int ParseId(string id)
        {
            return int.Parse(id.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? id.Substring(2) : id, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        private static byte[] Text(Encoding encoding, string text) => text == null ? null : encoding.GetBytes(text);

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
