using System.Globalization;
using System.Xml;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// One &lt;device&gt; entry of a device firmware update info file.
    /// </summary>
    public class Device
    {
        public Device(XmlNode node)
        {
            Node = node;
            Name = node.Attributes?["name"]?.Value;
            VendorId = new VendorId(ParseId(node, "usbVendorId"));
            ProductId = new ProductId(ParseId(node, "usbProductId"));
            DfuVendorId = new VendorId(ParseId(node, "usbDfuVendorId"));
            DfuProductId = new ProductId(ParseId(node, "usbDfuProductId"));
            Protocol = new Protocol(int.Parse(node.SelectSingleNode("fwUpdateProtocolId")?.InnerText ?? "0", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The element this entry was read from, with all its child elements.
        /// </summary>
        public XmlNode Node { get; }

        public string Name { get; }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public VendorId DfuVendorId { get; }

        public ProductId DfuProductId { get; }

        public Protocol Protocol { get; }

        /// <summary>
        /// Ids are written as "0x" and four hex digits.
        /// </summary>
        private static int ParseId(XmlNode node, string attribute)
        {
            string value = node.Attributes?[attribute]?.Value ?? throw new XmlException($"Missing '{attribute}' attribute on <device> element");
            if (!value.StartsWith("0x") || !int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id))
            {
                throw new XmlException($"Invalid '{attribute}' value '{value}' on <device> element");
            }

            return id;
        }
    }
}
