// Stand-in for the native MxUvc camera firmware update library: flashes a firmware image into the
// simulated camera found by its normal-mode product id and serial number.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Stubs.Devices;

namespace MxUvcFwuWrapper
{
    /// <summary>
    /// Reports each step of the update to the progress handler, on the thread that calls
    /// UpdateFirmware, and ends with ImageFlashCompleted or the reason it failed.
    /// </summary>
    public class MxUvcFwUpdateApi : IDisposable
    {
        private const int Blocks = 10;

        private ProgressHandler progressHandler;

        public void SetProgressHandler(ProgressHandler handler)
        {
            progressHandler = handler;
        }

        /// <summary>
        /// Flashes the image (see SimulatedFirmwareImage) and gives the camera its version. False,
        /// after UndefinedError, when no such camera is attached in normal mode; after
        /// ImageFileCorrupt for an image it cannot read; after VersionMismatch for an image for
        /// another product.
        /// </summary>
        public bool UpdateFirmware(ProductId productId, SerialNumber serialNumber, string imageFile)
        {
            Report(Status.ConnectingToService, 0);
            SimulatedDevice camera = FindCamera(SimulatedDeviceList.Load(), productId, serialNumber);
            if (camera == null)
            {
                return Fail(Status.UndefinedError);
            }

            Report(Status.StartingUpdateProcess, 0);
            SimulatedFirmwareImage image = SimulatedFirmwareImage.Read(imageFile);
            if (image == null)
            {
                return Fail(Status.ImageFileCorrupt);
            }

            if (!image.IsFor(camera))
            {
                return Fail(Status.VersionMismatch);
            }

            Report(Status.StartedUpdate, 0);
            for (int block = 1; block <= Blocks; block++)
            {
                Thread.Sleep(20);
                Report(Status.FlashingImage, 100 * block / Blocks);
            }

            bool taken = false;
            SimulatedDeviceList.Update(devices =>
            {
                camera = FindCamera(devices, productId, serialNumber);
                taken = camera != null;
                if (taken)
                {
                    camera.FirmwareVersion = image.Version.ToString();
                }

                return taken;
            });
            if (!taken)
            {
                return Fail(Status.UndefinedError);
            }

            Report(Status.ImageFlashCompleted, 100);
            return true;
        }

        public void Dispose()
        {
            progressHandler = null;
        }

        private void Report(Status status, int percent)
        {
            progressHandler?.Invoke(status, percent);
        }

        private bool Fail(Status status)
        {
            Report(status, 0);
            return false;
        }

        private static SimulatedDevice FindCamera(IEnumerable<SimulatedDevice> devices, ProductId productId, SerialNumber serialNumber)
        {
            return devices.FirstOrDefault(d => d.IsHid && d.InstanceId.ProductId == productId && d.SerialNumber == serialNumber.Value);
        }
    }
}
