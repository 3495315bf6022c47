// Stand-in for the native Sitel HID firmware update library: opens a simulated device in firmware
// update mode, writes images (see SimulatedFirmwareImage) into it and boots it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stubs.Devices;

namespace SitelHidFwuWrapper
{
    /// <summary>
    /// Works on one simulated device in firmware update mode, reporting from a background thread as
    /// the library does. An image whose third line names "VVVV:PPPP" is a bootloader (loader): after
    /// BootNormal the device stays in update mode and shows that product id. One whose third line is
    /// "LanguagePack 7" or "TunePack 1" is a language or tune pack of that region: after BootNormal
    /// the device's own node (BASE) has that pack region and the image's version as pack version.
    /// Any other image is firmware: after BootNormal the device is in normal mode with the image's
    /// version.
    /// </summary>
    public class SitelHidFwUpdateApi
    {
        private const int Blocks = 10;
        private const int BlockDelay = 20;
        private const int AnswerDelay = 100;
        private const int RebootDelay = 500;

        private string logFile;
        private ProgressHandler progressHandler;
        private DevicePresentHandler devicePresentHandler;
        private DeviceAbsentHandler deviceAbsentHandler;
        private int vendorId;
        private int productId;
        private string serialNumber;
        private string bootVersion;
        private int? bootProductId;
        private (int Region, string Version)? bootLanguagePack;
        private (int Region, string Version)? bootTunePack;

        /// <summary>
        /// Starts a session; each report is appended to the log file when one is named.
        /// </summary>
        public void Init(string logFile)
        {
            this.logFile = logFile;
        }

        public void SetProgressHandler(ProgressHandler handler) => progressHandler = handler;

        public void SetDevicePresentHandler(DevicePresentHandler handler) => devicePresentHandler = handler;

        public void SetDeviceAbsentHandler(DeviceAbsentHandler handler) => deviceAbsentHandler = handler;

        /// <summary>
        /// Opens the device in firmware update mode with these ids; false when there is none. The
        /// device-present handler follows once the device answers.
        /// </summary>
        public bool OpenDevice(int vendorId, int productId)
        {
            (this.vendorId, this.productId) = (vendorId, productId);
            serialNumber = null;
            SimulatedDevice device = Find(SimulatedDeviceList.Load());
            if (device == null)
            {
                return false;
            }

            serialNumber = device.SerialNumber;
            bool headsetPresent = device.Gnp?.ContainsKey("HS1") == true;
            Task.Run(() =>
            {
                Thread.Sleep(AnswerDelay);
                devicePresentHandler?.Invoke(headsetPresent);
            });
            return true;
        }

        public void CloseDevice()
        {
            serialNumber = null;
        }

        public void Cleanup()
        {
            progressHandler = null;
            devicePresentHandler = null;
            deviceAbsentHandler = null;
            logFile = null;
        }

        /// <summary>
        /// Writes the image into the opened device; false when no device is open or the file is
        /// missing. The device refuses (ERROR_MODEL_NUMBER) an image it cannot read or one for another
        /// product.
        /// </summary>
        public bool FirmwareUpdate(Target target, string path)
        {
            if (serialNumber == null || !File.Exists(path))
            {
                return false;
            }

            SimulatedFirmwareImage image = SimulatedFirmwareImage.Read(path);
            string kind = image?.Kind ?? string.Empty;
            int? loaderProductId = int.TryParse(kind.Split(':').Last(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id) ? id : null;
            string[] pack = kind.Split(' ');
            int packRegion = 0;
            string packKind = pack.Length == 2 && (pack[0] == "LanguagePack" || pack[0] == "TunePack") && int.TryParse(pack[1], out packRegion) ? pack[0] : null;
            Task.Run(() => Write(image, loaderProductId, packKind, packRegion));
            return true;
        }

        /// <summary>
        /// Reboots the opened device into the firmware or loader written last, with the packs written;
        /// DOWNLOAD_COMPLETE follows once it is back.
        /// </summary>
        public void BootNormal()
        {
            Task.Run(() =>
            {
                Thread.Sleep(RebootDelay);
                bool booted = false;
                SimulatedDeviceList.Update(devices =>
                {
                    SimulatedDevice device = Find(devices);
                    if (device != null)
                    {
                        device.FirmwareVersion = bootVersion ?? device.FirmwareVersion;
                        device.DfuProductId = bootProductId.HasValue ? $"0x{bootProductId:X4}" : device.DfuProductId;
                        device.Mode = bootProductId.HasValue ? "dfu" : "normal";
                        SimulatedGnpNode node = device.Gnp?.GetValueOrDefault("BASE");
                        if (node != null && bootLanguagePack.HasValue)
                        {
                            (node.LanguagePackRegion, node.LanguagePackVersion) = bootLanguagePack.Value;
                        }

                        if (node != null && bootTunePack.HasValue)
                        {
                            (node.TunePackRegion, node.TunePackVersion) = bootTunePack.Value;
                        }

                        booted = true;
                    }

                    return booted;
                });

                if (booted)
                {
                    Report(Status.DOWNLOAD_COMPLETE, 100);
                }
            });
        }

        private void Write(SimulatedFirmwareImage image, int? loaderProductId, string packKind, int packRegion)
        {
            Report(Status.DOWNLOAD_STARTED, 0);
            if (image == null || image.VendorId != vendorId || image.ProductId != productId)
            {
                Report(Status.ERROR_MODEL_NUMBER, 0);
                return;
            }

            Report(Status.MEMORY_ERASING, 0);
            for (int block = 1; block <= Blocks; block++)
            {
                Thread.Sleep(BlockDelay);
                if (Find(SimulatedDeviceList.Load()) == null)
                {
                    deviceAbsentHandler?.Invoke();
                    return;
                }

                Report(Status.MEMORY_WRITING, 100 * block / Blocks);
            }

            bootProductId = loaderProductId;
            if (packKind == "LanguagePack")
            {
                bootLanguagePack = (packRegion, image.Version.ToString());
            }
            else if (packKind == "TunePack")
            {
                bootTunePack = (packRegion, image.Version.ToString());
            }
            else
            {
                bootVersion = loaderProductId.HasValue ? bootVersion : image.Version.ToString();
            }

            Report(Status.MEMORY_VERIFYING, 100);
        }

        private void Report(Status status, int percent)
        {
            if (logFile != null)
            {
                File.AppendAllText(logFile, $"{DateTime.Now:O} {status} {percent}{Environment.NewLine}");
            }

            progressHandler?.Invoke(status, percent);
        }

        /// <summary>
        /// The device in firmware update mode with the opened ids (and, once open, its serial number).
        /// </summary>
        private SimulatedDevice Find(IEnumerable<SimulatedDevice> devices)
        {
            return devices.FirstOrDefault(d => d.IsInDfuMode && d.InstanceId.VendorId.Value == vendorId && d.InstanceId.ProductId.Value == productId
                && (serialNumber == null || d.SerialNumber == serialNumber));
        }
    }
}
