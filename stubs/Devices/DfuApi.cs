// Stand-in for the native DFU engine library: checks DFU images and downloads them into a
// simulated device that is in firmware update mode.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Stubs.Devices;

namespace DfuEngineWrapper
{
    /// <summary>
    /// Downloads an image (see SimulatedFirmwareImage) into the simulated device that shows the
    /// given ids in firmware update mode; the device then resets into normal mode with the image's
    /// version.
    /// </summary>
    public class DfuApi : IDisposable
    {
        private const int Blocks = 10;

        /// <summary>
        /// Reads the ids and the comment ("1 " and the version) of a DFU image; false when the file
        /// is no image.
        /// </summary>
        public bool IsDFUFileValid(string dfuFile, ref string comment, ref int vendorId, ref int productId, ref int dfuFileFormatVersion)
        {
            SimulatedFirmwareImage image = SimulatedFirmwareImage.Read(dfuFile);
            if (image == null)
            {
                return false;
            }

            comment = "1 " + image.Version;
            vendorId = image.VendorId;
            productId = image.ProductId;
            dfuFileFormatVersion = 1;
            return true;
        }

        /// <summary>
        /// Sends the image block by block, reporting the percentage sent. False when no device
        /// with these ids is in firmware update mode, or when it refuses the image (one it cannot
        /// read, or one for another product).
        /// </summary>
        public bool Download(int vendorId, int productId, string dfuFile, Action<int> progress)
        {
            SimulatedFirmwareImage image = File.Exists(dfuFile) ? SimulatedFirmwareImage.Read(dfuFile) : null;
            if (FindDevice(SimulatedDeviceList.Load(), vendorId, productId) == null || image == null)
            {
                return false;
            }

            for (int block = 1; block <= Blocks; block++)
            {
                Thread.Sleep(20);
                if (FindDevice(SimulatedDeviceList.Load(), vendorId, productId) == null)
                {
                    return false;
                }

                progress?.Invoke(100 * block / Blocks);
            }

            bool taken = false;
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = FindDevice(devices, vendorId, productId);
                taken = device != null && image.IsFor(device);
                if (taken)
                {
                    device.FirmwareVersion = image.Version.ToString();
                    device.Mode = "normal";
                }

                return taken;
            });
            return taken;
        }

        public void Dispose()
        {
        }

        private static SimulatedDevice FindDevice(System.Collections.Generic.IEnumerable<SimulatedDevice> devices, int vendorId, int productId)
        {
            return devices.FirstOrDefault(d => d.IsInDfuMode && SimulatedDevice.ParseId(d.VendorId) == vendorId && SimulatedDevice.ParseId(d.DfuProductId) == productId);
        }
    }
}
