using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    /// <summary>
    /// Reads a firmware package: a zip whose root holds BuildVector.xml and the files it lists, for
    /// example
    /// &lt;BuildVector&gt;&lt;MainVersion&gt;1.17.0&lt;/MainVersion&gt;&lt;TargetUsbProductId&gt;0x1114&lt;/TargetUsbProductId&gt;
    /// &lt;FirmwareFile filename="app.dfu" contentId="Firmware" targetId="Base" version="1.17.0" /&gt;&lt;/BuildVector&gt;.
    /// Optional elements: MinFwuAppVersionWindows, MaxPreloadCount, BootloaderUpdateThresholdVersion,
    /// BootloaderLoaderPid (more TargetUsbProductId elements may follow). Optional attributes of
    /// FirmwareFile: targetName, subtargetName, languageId, regionId, partition,
    /// sitelHidFwuTargetId, targetGnpAddress, updateOrder. Numbers are decimal or 0x hex.
    /// </summary>
    public static class BuildVectorReader
    {
        public const string ManifestFileName = "BuildVector.xml";

        /// <summary>
        /// Unpacks the zip into <paramref name="tempDir"/> (emptied first) and reads the manifest.
        /// A malformed manifest throws XmlException (or FormatException for a bad value); a
        /// missing one FileNotFoundException.
        /// </summary>
        public static FirmwareBuildVector Load(string file, string tempDir)
        {
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }

            ZipFile.ExtractToDirectory(file, tempDir);

            var manifest = new XmlDocument();
            manifest.Load(Path.Combine(tempDir, ManifestFileName));
            XmlElement root = manifest.DocumentElement;

            var buildVector = new FirmwareBuildVector
            {
                MinFwuAppVersionWindows = ParseVersion(root.SelectSingleNode("MinFwuAppVersionWindows")?.InnerText),
                MainVersion = ParseVersion(root.SelectSingleNode("MainVersion")?.InnerText),
                MaxPreloadCount = ParseNumber(root.SelectSingleNode("MaxPreloadCount")?.InnerText),
                BootloaderUpdateThresholdVersion = ParseVersion(root.SelectSingleNode("BootloaderUpdateThresholdVersion")?.InnerText),
                BootloaderLoaderPid = ParseNumber(root.SelectSingleNode("BootloaderLoaderPid")?.InnerText),
                TargetUsbProductIds = root.SelectNodes("TargetUsbProductId").Cast<XmlNode>().Select(node => ParseNumber(node.InnerText).Value).ToList()
            };

            foreach (XmlElement element in root.SelectNodes("FirmwareFile"))
            {
                buildVector.FirmwareFiles.Add(new FirmwareBuildVector.FirmwareFileInfo
                {
                    Filename = Path.Combine(tempDir, element.GetAttribute("filename")),
                    ContentId = Enum.Parse<FirmwareBuildVector.ContentID>(element.GetAttribute("contentId")),
                    TargetId = element.HasAttribute("targetId") ? Enum.Parse<FirmwareBuildVector.TargetID>(element.GetAttribute("targetId")) : FirmwareBuildVector.TargetID.Base,
                    TargetName = element.GetAttribute("targetName"),
                    SubtargetName = element.GetAttribute("subtargetName"),
                    Version = ParseVersion(element.GetAttribute("version")),
                    LanguageId = ParseNumber(element.GetAttribute("languageId")),
                    RegionId = ParseNumber(element.GetAttribute("regionId")),
                    Partition = ParseNumber(element.GetAttribute("partition")),
                    SitelHidFwuTargetId = ParseNumber(element.GetAttribute("sitelHidFwuTargetId")),
                    TargetGnpAddress = ParseNumber(element.GetAttribute("targetGnpAddress")),
                    UpdateOrder = ParseNumber(element.GetAttribute("updateOrder"))
                });
            }

            return buildVector;
        }

        private static Version ParseVersion(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : Version.Parse(text.Trim());
        }

        private static int? ParseNumber(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
