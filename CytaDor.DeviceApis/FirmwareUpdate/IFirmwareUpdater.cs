using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates one device with one firmware file.
    /// </summary>
    public interface IFirmwareUpdater : IDisposable
    {
        int LanguagePackRegion { get; set; }

        int LanguageCode { get; set; }

        int TunePackRegion { get; set; }

        bool SkipSubtargetUpdateIfUpToDate { get; set; }

        bool CreateLogFile { get; set; }

        PreconditionStatusCode PreconditionStatus { get; }

        FirmwareVersion FirmwareFileVersion { get; }

        event FirmwareUpdateProgressHandler ProgressChanged;

        /// <summary>
        /// Starts the update in the background; false when it could not start.
        /// </summary>
        bool StartUpdate();

        /// <summary>
        /// How long the whole update may take.
        /// </summary>
        TimeSpan GetMaxUpdateTimeout();
    }
}
