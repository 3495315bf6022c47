using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace CydaZo.Helpers
{
    /// <summary>
    /// Normal is the everyday USB identity. Dfu is the identity the device shows while in firmware
    /// update mode.
    /// </summary>
    public enum FwuDeviceMode { Normal, Dfu };

    /// <summary>
    /// Represents device information to be used in a device firmware update session.
    /// </summary>
    public class FwuDeviceInfo
    {
        /// <summary>
        /// Current mode of USB device.
        /// </summary>
        public FwuDeviceMode Mode { get; }

        /// <summary>
        /// USB VendorId when device is running in normal mode.
        /// </summary>
        public int? NormalModeVendorId { get; }

        /// <summary>
        /// USB ProductId when device is running in normal mode.
        /// </summary>
        public int? NormalModeProductId { get; }

        /// <summary>
        /// HID product type ID
        /// </summary>
        public int? ProductTypeId { get; }

        /// <summary>
        /// USB VendorId when device is running in firmware update mode.
        /// </summary>
        public int FirmwareUpdateModeVendorId { get; }

        /// <summary>
        /// USB ProductId when device is running in firmware update mode.
        /// </summary>
        public int FirmwareUpdateModeProductId { get; }

        /// <summary>
        /// Friendly name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Map to <see cref="FirmwareUpdateProtocol"/> enum
        /// </summary>
        public int FirmwareUpdateProtocolId { get; }

        /// <summary>
        /// Primary address in DEVICE_INFO chip domain for device. Slave address for PV slaves.
        /// </summary>
        public int PrimaryGnpAddress { get; }

        /// <summary>
        /// True if device has a secondary GNP address (i.e. it is a multi-slave device).
        /// </summary>
        public bool HasGnpAddress2 { get; }

        /// <summary>
        /// True if device is a headset with a dock. Used to determine if OTA firmware is done to right target.
        /// </summary>
        public bool HasDockableHeadset { get; }

        /// <summary>
        /// True if device supports language pack region code.
        /// </summary>
        public bool SupportsLanguagePackRegion { get; }

        /// <summary>
        /// True if device supports tune pack region code.
        /// </summary>
        public bool SupportsTunePackRegion { get; }

        /// <summary>
        /// True if device supports language code.
        /// </summary>
        public bool SupportsLanguageCode { get; }

        /// <summary>
        /// Is true if a device gets power directly from a USB connection
        /// </summary>
        public bool IsSelfPowered { get; }

        /// <summary>
        /// True if firmware download can be downgraded.
        /// </summary>
        public bool AllowFirmwareDowngrade { get; }

        /// <summary>
        /// True if device may be recovered from a failed firmware update. 
        /// </summary>
        public bool CanBeRecoveredFromFailedUpdate { get; }

        /// <summary>
        /// True if device must be power cycled (unplugged/replugged) after firmware update. 
        /// </summary>
        public bool MustBePowerCycledAfterFirmwareUpdate { get; }

        /// <summary>
        /// True if device must be docked in cradle after firmware update
        /// </summary>
        public bool MustBeDockedInCradleAfterFirmwareUpdate { get; }

        /// <summary>
        /// Firmware update duration in seconds (approximately)
        /// </summary>
        public int FirmwareUpdateDurationInSeconds { get; }

        /// <summary>
        /// Firmware info URL path.
        /// </summary>
        public string FirmwareInfoUrl { get; }

        /// <summary>
        ///  Map to <see cref="FirmwareUpdateModeCommandType"/> enum.
        /// </summary>
        public string FirmwareUpdateModeCommandType { get; }

        /// <summary>
        /// Finds the catalogue entry whose normal-mode or DFU-mode vendor and product IDs equal the
        /// given ones, and fills the properties from it. Every device element must carry all four
        /// ID attributes, or an XmlException is thrown even if a later element would match. If
        /// nothing matches, no exception is thrown and the properties keep their defaults.
        /// </summary>
        public FwuDeviceInfo(string deviceInfoXmlFile, int vendorId, int productId, int? productTypeId)
        {
            var xml = new XmlDocument();
            xml.Load(deviceInfoXmlFile);

            var root = xml.DocumentElement;

            if (root == null || !root.Name.Equals("FenlarioDeviceFirmwareUpdateInfo"))
                throw new XmlException("Invalid root element in " + deviceInfoXmlFile);

            var deviceNodes = xml.SelectNodes("/FenlarioDeviceFirmwareUpdateInfo/device");

            if (deviceNodes == null)
                throw new XmlException("Device not found in XML file");

            // IDs are compared as text, not as numbers, so catalogue values must be written as
            // "0x" plus four uppercase hex digits. For example, vendor 0x0b0e becomes "0x0B0E",
            // and an entry written "0x0b0e" would never match.
            var vendorIdHex = string.Format("0x{0:X04}", vendorId);
            var productIdHex = string.Format("0x{0:X04}", productId);
            foreach (XmlNode node in deviceNodes)
            {
                if (node.Attributes["usbVendorId"] == null)
                    throw new XmlException("Missing 'usbVendorId' attribute on <device> element");

                if (node.Attributes["usbProductId"] == null)
                    throw new XmlException("Missing 'usbProductId' attribute on <device> element");

                if (node.Attributes["usbDfuVendorId"] == null)
                    throw new XmlException("Missing 'usbDfuVendorId' attribute on <device> element");

                if (node.Attributes["usbDfuProductId"] == null)
                    throw new XmlException("Missing 'usbDfuProductId' attribute on <device> element");

                // A match on the normal-mode pair takes precedence over the DFU pair on the same
                // element.
                if (vendorIdHex.Equals(node.Attributes["usbVendorId"].Value) &&
                    productIdHex.Equals(node.Attributes["usbProductId"].Value))
                    Mode = FwuDeviceMode.Normal;
                else if (vendorIdHex.Equals(node.Attributes["usbDfuVendorId"].Value) &&
                         productIdHex.Equals(node.Attributes["usbDfuProductId"].Value))
                    Mode = FwuDeviceMode.Dfu;
                else
                    continue; // Not this node

                var childNodes = node.ChildNodes;
                if (childNodes.Count == 0)
                    throw new XmlException("Missing device child elements");

                // The product type filter applies only when both the catalogue entry and the
                // caller supply one. If either is absent, the first ID match is accepted without
                // it.
                var productTypeIdAttribute = node.Attributes["productTypeId"];
                if (productTypeIdAttribute != null && productTypeId.HasValue)
                {
                    // A differing product type skips this element so another entry with the same
                    // USB IDs can match.
                    if (!string.Format("0x{0:X04}", productTypeId.Value).Equals(productTypeIdAttribute.Value))
                        continue;

                    ProductTypeId = productTypeId.Value;
                }

                // Throws NullReferenceException if a matching element has no name attribute.
                Name = node.Attributes["name"].Value;

                string id = node.Attributes["usbDfuVendorId"].Value;
                // Substring(2) assumes the "0x" prefix. The DFU IDs are always parsed, so they are
                // set in both modes.
                FirmwareUpdateModeVendorId = int.Parse(id.Substring(2), NumberStyles.HexNumber);

                id = node.Attributes["usbDfuProductId"].Value;
                FirmwareUpdateModeProductId = int.Parse(id.Substring(2), NumberStyles.HexNumber);

                // Normal-mode IDs are known only when the device was found by its normal identity.
                // In DFU mode they stay null.
                if (Mode == FwuDeviceMode.Normal)
                {
                    NormalModeProductId = productId;
                    NormalModeVendorId = vendorId;
                }

                // Unknown child elements are traced and ignored. Known ones overwrite properties,
                // and a repeated element keeps its last value. Values must parse exactly:
                // int.Parse and bool.Parse throw on text such as "yes" or an empty element.
                foreach (XmlNode child in childNodes)
                    switch (child.Name)
                    {
                        case "primaryGnpAddress":
                            PrimaryGnpAddress = int.Parse(child.InnerText);
                            break;
                        case "fwInfoUrl":
                            FirmwareInfoUrl = child.InnerText;
                            break;
                        case "fwUpdateProtocolId":
                            FirmwareUpdateProtocolId = int.Parse(child.InnerText);
                            break;
                        case "fwUpdateModeCommandType":
                            FirmwareUpdateModeCommandType = child.InnerText;
                            break;
                        case "fwUpdateDurationInSecs":
                            FirmwareUpdateDurationInSeconds = int.Parse(child.InnerText);
                            break;
                        case "requiresLanguagePackRegion":
                            SupportsLanguagePackRegion = bool.Parse(child.InnerText);
                            break;
                        case "requiresTunePackRegion":
                            SupportsTunePackRegion = bool.Parse(child.InnerText);
                            break;
                        case "requiresLanguageSelection":
                            SupportsLanguageCode = bool.Parse(child.InnerText);
                            break;
                        case "allowFirmwareDowngrade":
                            AllowFirmwareDowngrade = bool.Parse(child.InnerText);
                            break;
                        case "canBeRecoveredFromFailedUpdate":
                            CanBeRecoveredFromFailedUpdate = bool.Parse(child.InnerText);
                            break;
                        case "isSelfPowered":
                            IsSelfPowered = bool.Parse(child.InnerText);
                            break;
                        case "mustBePowerCycledAfterFwUpdate":
                            MustBePowerCycledAfterFirmwareUpdate = bool.Parse(child.InnerText);
                            break;
                        case "mustBeDockedInCradleAfterFwUpdate":
                            MustBeDockedInCradleAfterFirmwareUpdate = bool.Parse(child.InnerText);
                            break;
                        case "hasGnpAddress2":
                            HasGnpAddress2 = bool.Parse(child.InnerText);
                            break;
                        case "hasDockableHeadset":
                            HasDockableHeadset = bool.Parse(child.InnerText);
                            break;
                        default:
                            Trace.WriteLine("Unknown child element: " + child.Name);
                            break;
                    }

                break;
            }
        }
    }
}
