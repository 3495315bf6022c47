// Stand-in for the PanaCast camera API library: answers for the simulated PanaCast cameras of the
// data file (vendor 0x2B93), found by serial number.
using System;
using System.Linq;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using PanaCastAPI.PanaCast;

namespace Stubs.Devices
{
    /// <summary>
    /// A camera that is not attached throws InvalidOperationException. Taking a firmware image is
    /// not simulated yet.
    /// </summary>
    public class SimulatedPanaCastApi : IPanaCastApi
    {
        private ProgressHandler progressHandler;

        public FirmwareVersionInfo GetFirmwareVersion(string serialNumber)
        {
            return new FirmwareVersionInfo(Version.Parse(FindCamera(serialNumber).FirmwareVersion));
        }

        public bool IsCameraStreaming(string serialNumber)
        {
            return FindCamera(serialNumber).Streaming;
        }

        public void SetProgressHandler(ProgressHandler progressHandler)
        {
            this.progressHandler = progressHandler;
        }

        public void UpdateFirmware(string serialNumber, string firmwareFilePath)
        {
            throw new NotSupportedException("The simulated PanaCast camera does not take firmware images yet.");
        }

        public void Dispose()
        {
            progressHandler = null;
        }

        private static SimulatedDevice FindCamera(string serialNumber)
        {
            return SimulatedDeviceList.Load().FirstOrDefault(d =>
                    SimulatedDevice.ParseId(d.VendorId) == VendorId.AltiaSystems.Value && !d.IsInDfuMode && d.SerialNumber == serialNumber)
                ?? throw new InvalidOperationException($"No PanaCast camera with serial number {serialNumber} is attached.");
        }
    }
}
