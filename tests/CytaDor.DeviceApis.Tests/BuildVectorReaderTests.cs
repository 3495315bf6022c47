/*
 * Zips a manifest string under BuildVectorReader.ManifestFileName in a temporary folder, loads it
 * with BuildVectorReader.Load and checks the parsed minimum updater version, and that malformed
 * XML surfaces as XmlException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using CytaDor.DeviceApis.FwBuildVectorReader;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    public class BuildVectorReaderTests
    {
        [Fact]
        public void ReadsTheMinimumUpdaterVersionFromTheManifest()
        {
            Assert.Equal(new Version(2, 1, 0, 0), Load("<BuildVector><MinFwuAppVersionWindows>2.1.0.0</MinFwuAppVersionWindows></BuildVector>").MinFwuAppVersionWindows);
        }

        [Fact]
        public void MalformedManifestThrowsXmlException()
        {
            // The root element is never closed.
            Assert.Throws<XmlException>(() => Load("<BuildVector>"));
        }

        private static FirmwareBuildVector Load(string manifest)
        {
            // A GUID in "N" format gives every call its own folder, so tests do not share files.
            string folder = Path.Combine(Path.GetTempPath(), "BuildVectorTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string zip = Path.Combine(folder, "firmware.zip");
                // The inner writer is disposed first and then the archive, so the zip is complete
                // on disk before Load opens it.
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(BuildVectorReader.ManifestFileName).Open()))
                {
                    writer.Write(manifest);
                }

                return BuildVectorReader.Load(zip, Path.Combine(folder, "unpacked"));
            }
            finally
            {
                // Runs even when Load throws, as in the malformed case, and removes the zip and
                // the unpacked files.
                Directory.Delete(folder, true);
            }
        }
    }
}
