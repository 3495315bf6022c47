/*
 * Decides whether a firmware version may be installed on a device. A static check rejects OTA
 * updates when the installed version is below a hard-coded floor for three PID groups. The
 * instance check reads hardware and configuration IDs and the product type from the device. It
 * then applies two tests in turn: ranges from the XML constraints document, and hard-coded minimum
 * target versions per USB PID. A version passes only if both tests allow it. Any exception while
 * reading the device or evaluating the XML makes the instance check return true.
 */
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.DataTypes;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CydaZo.Helpers
{
    public class FwVersionConstraints
    {
        /// <summary>
        /// USB product IDs compared with the usbProductId argument; each switch case groups the
        /// PIDs that share one limit.
        /// </summary>
        private const int BIZ_2400_DUO_PID = 0x91C;                 // Biz 2400 Duo - USB
        private const int BIZ_2400_DUO_MS_PID = 0x90A;              // Biz 2400 Duo - USB MS
        private const int LINK_220_PID = 0x90E;                     // LINK 220
        private const int LINK_280_PID = 0x910;                     // LINK 280
        private const int STEALTH_PID = 0x963;                     // Stealth
        private const int EVOLVE_20_DUO_MS = 0x300;                 // Evolve 20 Duo - USB MS
        private const int EVOLVE_20_DUO = 0x301;                    // Evolve 20 Duo - USB
        private const int EVOLVE_20_MONO_MS = 0x302;                // Evolve 20 Mono - USB MS
        private const int EVOLVE_20_MONO = 0x303;                   // Evolve 20 Mono - USB
        private const int EVOLVE_20_SE_TORRITIX_UC_150 = 0xA50C;        // Evolve 20 SE Torritix UC 150 - USB
        private const int EVOLVE_20_SE_HP_UC = 0xA600;              // Evolve 20 SE IXVEVO UC - USB
        private const int EVOLVE_20_SE_NXT_UC2000 = 0xA710;         // Evolve 20 SE NXT UC2000 - USB
        private const int EVRITRA_VOIP_WIRED_HS = 0xA810;            // Evritra VoIP Wired Headset - USB
        /// <summary>
        /// Unlike the PIDs above, these two are product type values, compared with (majorType
        /// &lt;&lt; 8) + identifier as read from the device.
        /// </summary>
        private const int EVOLVE_20_SE_MONO_PRODUCT_TYPE_ID = 0x14A;  // Evolve 20 SE Mono - USB
        private const int EVOLVE_20_SE_DUO_PRODUCT_TYPE_ID  = 0x14B;  // Evolve 20 SE Duo - USB
        private const int EVOLVE_30_II_TORRITIX_UC_350 = 0xA509;        // Evolve 30 II Torritix UC 350 - USB
        private const int EVOLVE2_30_WFH = 0xE35;                   // Evolve2 30 WFH - USB
        private const int ELDERIX_ENGAGE_50_HS_UC = 0xAE51;           // Elderix Engage 50 - USB
        private const int ELDERIX_ENGAGE_50_HS_AND_CTRL_MS = 0xAE52;  // Elderix Engage 50 ( headset and control ) - USB MS
        private const int ELDERIX_ENGAGE_50_HS_AND_CTRL_UC = 0xAE50;  // Elderix Engage 50 ( headset and control ) - USB
        private const int ELDERIX_ENGAGE_65_HID = 0xAE60;             // Elderix Engage 65 - USB HID
        private const int ELDERIX_ENGAGE_65_MONO = 0xAE63;            // Elderix Engage 65 - USB MONO
        private const int ELDERIX_ENGAGE_65_STEREO = 0xAE62;          // Elderix Engage 65 - USB Stereo
        private const int ELDERIX_EVOLVE2_40_STEREO_UC = 0xAE40;      // Elderix Evolve2 40 - USB Stereo UC
        private const int STAPLES_ENGAGE_75_HID = 0xA700;           // Staples Engage 75 - USB HID
        private const int STAPLES_ENGAGE_75_STEREO = 0xA701;        // Staples Engage 75 - USB Stereo
        private const int STAPLES_ENGAGE_75_STEREO_MS = 0xA702;     // Staples Engage 75 - USB Stereo MS
        private const int STAPLES_ENGAGE_75_MONO = 0xA703;          // Staples Engage 75 - USB Mono
        private const int STAPLES_ENGAGE_75_MONO_MS = 0xA704;       // Staples Engage 75 - USB Mono MS
        private const int STAPLES_ENGAGE_75_CONVERTIBLE = 0xA705;   // Staples Engage 75 - USB Convertible
        private const int STAPLES_ENGAGE_75_CONVERTIBLE_MS = 0xA706; // Staples Engage 75 - USB Convertible MS

        private readonly ILogger logger;
        /// <summary>
        /// Expected layout: constraint elements whose parent carries a usbProductId and optionally
        /// a productTypeId, each constraint with hw_id and cfg_id attributes and minFwVersion and
        /// maxFwVersion child elements.
        /// </summary>
        private readonly XDocument constraintsXmlDoc;

        /// <summary>
        /// Inclusive version range taken from one constraint element.
        /// </summary>
        private class FwConstraint
        {
            public Version MinVersion { get; set; }
            public Version MaxVersion { get; set; }
        };

        public FwVersionConstraints(ILogger logger, XDocument constraintsXmlDoc)
        {
            this.logger = logger;
            this.constraintsXmlDoc = constraintsXmlDoc;
        }

        /// <summary>
        /// Only three PID groups have an OTA floor, and every other PID returns false. Example:
        /// 1.30.1 for 0x90A or 0x91C is below 1.30.2, so the result is true. A two-part version
        /// such as 2.0 has Build -1, so it compares below 2.0.0.
        /// </summary>
        public static bool IsCurrentFwVersionBelowRequiredMinimumForUpdate(int pid, Version version)
        {
            var result = false;

            switch (pid)
            {
                case BIZ_2400_DUO_MS_PID:
                case BIZ_2400_DUO_PID:
                    var minimumRequiredVersionForOtaUpdate = new Version("1.30.2");
                    result = version.CompareTo(minimumRequiredVersionForOtaUpdate) < 0;
                    break;
                case LINK_220_PID:
                case LINK_280_PID:
                    minimumRequiredVersionForOtaUpdate = new Version("1.30.0");
                    result = version.CompareTo(minimumRequiredVersionForOtaUpdate) < 0;
                    break;
                case STEALTH_PID:
                    minimumRequiredVersionForOtaUpdate = new Version("2.0.0");
                    result = version.CompareTo(minimumRequiredVersionForOtaUpdate) < 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Applies to any target version, not only lower ones. The VERSION_REQ read goes to HS1 for
        /// OTA and to the primary address otherwise, while GetDeviceType always uses the primary
        /// address.
        /// </summary>
        public bool IsFirmwareDowngradeAllowed(FwuDevice device, FirmwareVersion version, int usbProductId, bool otaUpdate)
        {
            var newFirmwareVersion = version.Version;
            try
            {
                var deviceAddress = otaUpdate ? Address.HS1 : device.PrimaryGnpAddress;
                PacketData response = device.SendGnpReadPacket(deviceAddress, IDENTSubcommand.VERSION_REQ);
                // The first two response bytes are taken as hardware ID and configuration ID. They
                // select XML constraints through the hw_id and cfg_id attributes.
                var hwId = response[0];
                var cfgId = response[1];
                logger.LogDebug($"IsFirmwareDowngradeAllowed returned HW ID: {hwId} and CFG ID: {cfgId}");

                device.GetDeviceType(out int majorType, out int identifier, (byte)device.PrimaryGnpAddress);
                logger.LogDebug($"IsFirmwareDowngradeAllowed returned majorType: {majorType} and identifier: {identifier}");
                
                // Builds the product type as a 16-bit number, so major type 2 and identifier 5
                // give 0x205 (517). A result of 0 is treated as unknown and passed on as null.
                var productTypeNullable = ((majorType << 8) + identifier) == 0 ? (int?)null : ((majorType << 8) + identifier);

                // The XML range test runs first, and the hard-coded floor test runs only if it
                // passes.
                if (!IsFwVersionAllowed(newFirmwareVersion, usbProductId, productTypeNullable, hwId, cfgId))
                {
                    logger.LogDebug($"IsFirmwareDowngradeAllowed returns false for {device.Name}, FW ver: {newFirmwareVersion}");
                    return false;
                }

                if (!IsFwVersionAllowed(newFirmwareVersion, usbProductId, productTypeNullable))
                {
                    logger.LogDebug($"IsFirmwareDowngradeAllowed returns false for {device.Name}, FW ver: {newFirmwareVersion}");
                    return false;
                }

            }
            catch (Exception exception)
            {
                // Any failure, such as a device that does not answer VERSION_REQ or an unparsable
                // version in the XML, is only logged, and the method then falls through to return
                // true.
                logger.LogError(exception, $"IsFirmwareDowngradeAllowed: Exception reading GNP_IDENT_VERSION_REQ: {exception.Message}");
            }

            logger.LogDebug($"IsFirmwareDowngradeAllowed returns true for {device.Name}, FW ver: {newFirmwareVersion}");
            return true;
        }

        /// <summary>
        /// Hard-coded minimum target versions per USB PID, and PIDs not listed are always allowed.
        /// The first group of four PIDs is limited only when the product type is one of the two
        /// product type constants, and then needs at least 3.2.0. The version is compared as given,
        /// so a two-part value such as 3.4 has Build -1 and counts as below 3.4.0.
        /// </summary>
        private bool IsFwVersionAllowed(Version newFwVersion, int usbProductId, int? productType)
        {
            switch (usbProductId)
            {
                // Evolve 20 SE Mono & Duo 
                case EVOLVE_20_DUO_MS:
                case EVOLVE_20_DUO:
                case EVOLVE_20_MONO_MS:
                case EVOLVE_20_MONO:
                    if (productType.HasValue && (productType.Value == EVOLVE_20_SE_MONO_PRODUCT_TYPE_ID || productType.Value == EVOLVE_20_SE_DUO_PRODUCT_TYPE_ID))
                    {
                        if (newFwVersion.CompareTo(new Version(3, 2, 0)) < 0)
                        {
                            return false;
                        }
                    }
                    break;
                case EVOLVE_20_SE_TORRITIX_UC_150:
                case EVOLVE_20_SE_HP_UC:
                    // Example: 3.3.9 is below 3.4.0, so it returns false; 3.4.0 and later pass.
                    if (newFwVersion.CompareTo(new Version(3, 4, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case EVOLVE_20_SE_NXT_UC2000:
                    if (newFwVersion.CompareTo(new Version(3, 7, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case EVRITRA_VOIP_WIRED_HS:
                    if (newFwVersion.CompareTo(new Version(2, 11, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case EVOLVE_30_II_TORRITIX_UC_350:
                    if (newFwVersion.CompareTo(new Version(2, 4, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case EVOLVE2_30_WFH:
                    if (newFwVersion.CompareTo(new Version(1, 5, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case ELDERIX_ENGAGE_50_HS_AND_CTRL_UC:
                case ELDERIX_ENGAGE_50_HS_UC:
                case ELDERIX_ENGAGE_50_HS_AND_CTRL_MS:
                    if (newFwVersion.CompareTo(new Version(2, 6, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case ELDERIX_ENGAGE_65_HID:
                case ELDERIX_ENGAGE_65_STEREO:
                case ELDERIX_ENGAGE_65_MONO:
                    if (newFwVersion.CompareTo(new Version(4, 4, 1)) < 0)
                    {
                        return false;
                    }
                    break;
                case ELDERIX_EVOLVE2_40_STEREO_UC:
                    if (newFwVersion.CompareTo(new Version(2, 8, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case STAPLES_ENGAGE_75_HID:
                case STAPLES_ENGAGE_75_STEREO:
                case STAPLES_ENGAGE_75_STEREO_MS:
                case STAPLES_ENGAGE_75_MONO:
                case STAPLES_ENGAGE_75_MONO_MS:
                case STAPLES_ENGAGE_75_CONVERTIBLE:
                case STAPLES_ENGAGE_75_CONVERTIBLE_MS:
                    if (newFwVersion.CompareTo(new Version(3, 2, 2)) < 0)
                    {
                        return false;
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Checks the version against XML ranges matched by USB PID, product type, hw_id and
        /// cfg_id, searching from the most specific tier down to a less specific one.
        /// </summary>
        private bool IsFwVersionAllowed(Version fwVersion, int usbProductId, int? productType, int hwId, int cfgId)
        {
            Version version;
            if (fwVersion.Build < 0)
            {
                version = new Version(fwVersion.Major, fwVersion.Minor, 0);
            }
            else
            {
                version = new Version(fwVersion.Major, fwVersion.Minor, fwVersion.Build);
            }

            string hexProductTypeId = null;
            // PIDs and product types are matched as four-digit uppercase hex text, so 0x90E
            // becomes "090E". The hw_id and cfg_id values are matched as decimal text, so 10
            // becomes "10".
            var hexUsbProductId = string.Format("{0:X04}", usbProductId);
            IEnumerable<FwConstraint> productTypeSpecificVersionConstraints;
            if (productType.HasValue)
            {
                // First look for product specific constraint with corresponding hw_id, cfg_id
                hexProductTypeId = string.Format("{0:X04}", productType.GetValueOrDefault());
                // These queries are lazy. Count() and the later foreach each re-read the document
                // and re-parse minFwVersion and maxFwVersion, and a missing element or unparsable
                // version throws during that enumeration.
                var relevantProductTypeSpecificConstraints = constraintsXmlDoc
                   .Descendants("constraint")
                   .Where(constraint => (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                        && (string)constraint.Parent.Attribute("productTypeId") == hexProductTypeId
                                        && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                        && (string)constraint.Attribute("cfg_id") == cfgId.ToString())
                   .Select(constraint => new FwConstraint
                   {
                       MinVersion = new Version(constraint.Element("minFwVersion").Value),
                       MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                   });

                // if such constraint was not found, look specific product constraint that do not limit to specific hw_id, cfg_id
                if (relevantProductTypeSpecificConstraints is null || relevantProductTypeSpecificConstraints.Count() == 0)
                {
                    // Fallback tier: entries under a parent with the same usbProductId and no
                    // productTypeId attribute.
                    relevantProductTypeSpecificConstraints = constraintsXmlDoc
                       .Descendants("constraint")
                       .Where(constraint => (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                            && constraint.Parent.Attribute("productTypeId") == null
                                            && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                            && (string)constraint.Attribute("cfg_id") == cfgId.ToString())
                       .Select(constraint => new FwConstraint
                       {
                           MinVersion = new Version(constraint.Element("minFwVersion").Value),
                           MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                       });
                }
                productTypeSpecificVersionConstraints = relevantProductTypeSpecificConstraints;
            }
            else
            {
                // With no product type, any parent with a matching usbProductId qualifies, whether
                // or not it has a productTypeId.
                productTypeSpecificVersionConstraints = constraintsXmlDoc
                   .Descendants("constraint")
                   .Where(constraint => (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                        && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                        && (string)constraint.Attribute("cfg_id") == cfgId.ToString())
                   .Select(constraint => new FwConstraint
                   {
                       MinVersion = new Version(constraint.Element("minFwVersion").Value),
                       MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                   });
            }

            // Check constraint if found 
            if (productTypeSpecificVersionConstraints.Count() > 0)
            {
                // Bounds are inclusive and one matching range is enough. With ranges 1.2.0–1.9.9
                // and 3.0.0–3.1.0, the versions 1.9.9 and 3.0.5 pass, while 2.0.0 falls through to
                // return false.
                foreach (var eachConstraint in productTypeSpecificVersionConstraints)
                {
                    if (version.CompareTo(eachConstraint.MinVersion) >= 0 && version.CompareTo(eachConstraint.MaxVersion) <= 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            else 
            // if both hw_id and cfg_id are 0 OR constraint for specified product was not found, allow downgrade
            if (hwId == 0 && cfgId == 0)
            {
                // Example: with no matching entry, IDs 0 and 0 give true, but IDs 0 and 3 reach
                // the false below.
                return true;
            }

            // if neither hxUsb PID not hwdId + cfgId constraint was not found, downgrade NOT allowed
            return false;
        }
    }
}
