using System;
using CytaDor.DeviceApis.FwBuildVectorReader;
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

        /// <summary>
        /// The version the device runs now; null where the updater has not read it.
        /// </summary>
        Version DeviceFirmwareVersion { get; }

        /// <summary>
        /// The package's build vector; null for a file that is not a package.
        /// </summary>
        FirmwareBuildVector BuildVectorInfo { get; }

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
