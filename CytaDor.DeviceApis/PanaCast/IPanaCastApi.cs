using System;
using PanaCastAPI.PanaCast;

namespace CytaDor.DeviceApis.PanaCast
{
    /// <summary>
    /// The PanaCast camera API; each call names the camera by its serial number.
    /// </summary>
    public interface IPanaCastApi : IDisposable
    {
        FirmwareVersionInfo GetFirmwareVersion(string serialNumber);

        bool IsCameraStreaming(string serialNumber);

        /// <summary>
        /// Null removes the handler.
        /// </summary>
        void SetProgressHandler(ProgressHandler progressHandler);

        void UpdateFirmware(string serialNumber, string firmwareFilePath);
    }
}
