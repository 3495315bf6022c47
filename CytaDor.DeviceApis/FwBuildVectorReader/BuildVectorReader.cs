using System;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    /// <summary>
    /// Reads a firmware package: a zip whose root holds BuildVector.xml, for example
    /// &lt;BuildVector&gt;&lt;MinFwuAppVersionWindows&gt;2.0.0.0&lt;/MinFwuAppVersionWindows&gt;&lt;/BuildVector&gt;.
    /// </summary>
    public static class BuildVectorReader
    {
        public const string ManifestFileName = "BuildVector.xml";

        /// <summary>
        /// Unpacks the zip into <paramref name="tempDir"/> (emptied first) and reads the manifest.
        /// A malformed manifest throws XmlException; a missing one FileNotFoundException.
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

            string minVersion = manifest.DocumentElement?.SelectSingleNode("MinFwuAppVersionWindows")?.InnerText;
            return new FirmwareBuildVector
            {
                MinFwuAppVersionWindows = string.IsNullOrWhiteSpace(minVersion) ? null : Version.Parse(minVersion.Trim())
            };
        }
    }
}
