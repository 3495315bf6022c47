// Stand-in for the PanaCast camera API library: answers for the simulated PanaCast cameras of the
// data file (vendor 0x2B93), found by serial number, and takes their firmware images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using PanaCastAPI.PanaCast;

namespace Stubs.Devices
{
    /// <summary>
    /// A camera that is not attached, or reboots, throws InvalidOperationException. A firmware
    /// image names its version on its first line.
    /// </summary>
    public class SimulatedPanaCastApi : IPanaCastApi
    {
        private const int BlockSize = 64 * 1024;

        private static readonly TimeSpan RebootTime = TimeSpan.FromSeconds(2);

        private ProgressHandler progressHandler;

        public FirmwareVersionInfo GetFirmwareVersion(string serialNumber)
        {
            return new FirmwareVersionInfo(Version.Parse(FindCamera(SimulatedDeviceList.Load(), serialNumber).FirmwareVersion));
        }

        public bool IsCameraStreaming(string serialNumber)
        {
            return FindCamera(SimulatedDeviceList.Load(), serialNumber).Streaming;
        }

        public void SetProgressHandler(ProgressHandler progressHandler)
        {
            this.progressHandler = progressHandler;
        }

        /// <summary>
        /// Sends the image in blocks, reporting progress after each, then the camera reboots for a
        /// moment and comes back with the image's version. An image without a version is refused.
        /// </summary>
        public void UpdateFirmware(string serialNumber, string firmwareFilePath)
        {
            byte[] image = File.ReadAllBytes(firmwareFilePath);
            if (!Version.TryParse(Encoding.UTF8.GetString(image).Split('\n')[0].Trim(), out Version version))
            {
                throw new InvalidDataException($"The camera refused {firmwareFilePath}: its first line names no firmware version.");
            }

            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice camera = FindCamera(devices, serialNumber);
                for (int sent = 0; sent < image.Length;)
                {
                    sent = Math.Min(image.Length, sent + BlockSize);
                    progressHandler?.Invoke(null, (int)(100L * sent / image.Length));
                }

                camera.FirmwareVersion = version.ToString();
                camera.Reboot(RebootTime);
                return true;
            });
        }

        public void Dispose()
        {
            progressHandler = null;
        }

        private static SimulatedDevice FindCamera(IEnumerable<SimulatedDevice> devices, string serialNumber)
        {
            return devices.FirstOrDefault(d => SimulatedDevice.ParseId(d.VendorId) == VendorId.AltiaSystems.Value && !d.IsInDfuMode
                    && d.SerialNumber == serialNumber && !(d.RebootingUntil > DateTime.UtcNow))
                ?? throw new InvalidOperationException($"No PanaCast camera with serial number {serialNumber} is attached.");
        }
    }
}
