// Stand-in for the contents of a device firmware image: what a simulated device reads from an
// image it is given.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs.Devices
{
    /// <summary>
    /// A simulated firmware image names its version on its first line and, on its second, the
    /// vendor and product id (in firmware update mode) of the device it is for, as "0B0E:1114";
    /// any bytes may follow (SitelHidFwUpdateApi reads a third line: a bootloader's "VVVV:PPPP", or
    /// a pack's "LanguagePack 7" / "TunePack 1"). A device refuses an image it cannot read this way.
    /// </summary>
    public class SimulatedFirmwareImage
    {
        public Version Version { get; private set; }

        public int VendorId { get; private set; }

        public int ProductId { get; private set; }

        /// <summary>
        /// The third line, where an image says what else it is; empty when there is none.
        /// </summary>
        public string Kind { get; private set; }

        /// <summary>
        /// Reads the image's bytes; null when they name no version and product.
        /// </summary>
        public static SimulatedFirmwareImage From(byte[] image)
        {
            string[] lines = Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 256)).Split('\n').Select(line => line.Trim()).ToArray();
            string[] ids = lines.Length > 1 ? lines[1].Split(':') : Array.Empty<string>();
            if (!Version.TryParse(lines[0], out Version version) || ids.Length != 2
                || !int.TryParse(ids[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int vendorId)
                || !int.TryParse(ids[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int productId))
            {
                return null;
            }

            return new SimulatedFirmwareImage { Version = version, VendorId = vendorId, ProductId = productId, Kind = lines.Length > 2 ? lines[2] : string.Empty };
        }

        /// <summary>
        /// Reads the image file; null when it names no version and product.
        /// </summary>
        public static SimulatedFirmwareImage Read(string path)
        {
            return File.Exists(path) ? From(File.ReadAllBytes(path)) : null;
        }

        /// <summary>
        /// True when the image is for the device with these ids in firmware update mode.
        /// </summary>
        public bool IsFor(SimulatedDevice device)
        {
            return VendorId == SimulatedDevice.ParseId(device.VendorId) && ProductId == SimulatedDevice.ParseId(device.DfuProductId);
        }
    }
}
