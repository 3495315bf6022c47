// Stand-in for the USB mass-storage copy library: the drive of a simulated device in massStorage
// mode, which keeps the version of the image copied onto it in the data file.
using System.IO;
using System.Linq;
using System.Threading;
using MassStorageFirmwareUpdate;

namespace Stubs.Devices
{
    /// <summary>
    /// Copies a firmware image (see SimulatedFirmwareImage) onto the drive in blocks. The device
    /// refuses an image it cannot read or one for another product, and the copy then throws
    /// IOException, as it does when the drive is gone.
    /// </summary>
    public class SimulatedMassStorageDevice : IMassStorageDevice
    {
        private const int Blocks = 10;

        private readonly string serialNumber;

        public SimulatedMassStorageDevice(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public event FileCopyProgressHandler OnFileCopyProgressChanged;

        public event FileCopyCompleteHandler OnFileCopyComplete;

        public void CopyToDrive(string sourceFile, string targetFilename)
        {
            SimulatedFirmwareImage image = SimulatedFirmwareImage.From(File.ReadAllBytes(sourceFile));
            bool cancel = false;
            for (int block = 1; block <= Blocks && !cancel; block++)
            {
                Thread.Sleep(20);
                OnFileCopyProgressChanged?.Invoke(100.0 * block / Blocks, ref cancel);
            }

            if (cancel)
            {
                return;
            }

            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = devices.FirstOrDefault(d => UsbMassStorageDeviceScanner.IsDriveOf(d, serialNumber))
                    ?? throw new IOException($"The drive of {serialNumber} is gone.");
                if (image == null || !image.IsFor(device))
                {
                    throw new IOException($"The device {serialNumber} refused {targetFilename}: it is no firmware image for it.");
                }

                device.CopiedFirmwareVersion = image.Version.ToString();
                return true;
            });
            OnFileCopyComplete?.Invoke();
        }
    }
}
