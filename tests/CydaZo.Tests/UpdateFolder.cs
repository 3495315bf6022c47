using System;
using System.IO;
using System.IO.Compression;

namespace CydaZo.Tests
{
    /// <summary>
    /// A temporary folder holding a copy of a simulated device file, which CYDAZO_SIMULATED_DEVICES
    /// names while the folder lives, and the firmware packages a test makes.
    /// </summary>
    public sealed class UpdateFolder : IDisposable
    {
        private const string DevicesVariable = "CYDAZO_SIMULATED_DEVICES";

        private int packages;

        public UpdateFolder(string devicesFile)
        {
            Folder = Directory.CreateTempSubdirectory("cydazo-update-").FullName;
            File.Copy(CydaZoRun.DataFile(devicesFile), Path.Combine(Folder, "devices.json"));
            Environment.SetEnvironmentVariable(DevicesVariable, Path.Combine(Folder, "devices.json"));
        }

        public string Folder { get; }

        /// <summary>
        /// A simulated firmware image of the version, for the device with the update-mode product
        /// id (hex).
        /// </summary>
        public static string Image(string version, string dfuProductId) => $"{version}\n0B0E:{dfuProductId}\n";

        /// <summary>
        /// Makes a package whose BuildVector.xml holds the manifest elements, with the files given
        /// by name and content; returns its path.
        /// </summary>
        public string Package(string manifest, params (string Name, string Content)[] files)
        {
            string path = Path.Combine(Folder, $"package{++packages}.zip");
            using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
            Write(zip, "BuildVector.xml", "<BuildVector>" + manifest + "</BuildVector>");
            foreach ((string name, string content) in files)
            {
                Write(zip, name, content);
            }

            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DevicesVariable, null);
            Directory.Delete(Folder, true);
        }

        private static void Write(ZipArchive zip, string name, string content)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(content);
        }
    }
}
