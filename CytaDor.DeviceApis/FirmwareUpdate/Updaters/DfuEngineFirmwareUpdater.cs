using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;
using DfuEngineWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a device through the DFU engine: the device is switched to firmware update mode,
    /// found there by its update-mode ids, the package's firmware image is downloaded into it, and
    /// it resets into normal mode. A device found in update mode (recovery) starts at the download.
    /// An instance runs once.
    /// </summary>
    public abstract class DfuEngineFirmwareUpdater : IFirmwareUpdater
    {
        private const int UPDATE_MODE_DETECTION_TIMEOUT = 30000;
        private const int UPDATE_MODE_DETECTION_POLL_INTERVAL = 500;

        private readonly IDevice device;
        private readonly Action dfuModeAction;
        private readonly string firmwareFile;
        private readonly int fwUpdateModeVid;
        private readonly int fwUpdateModePid;
        private string unzipTempFolder;
        private PreconditionStatusCode preconditionStatus;
        private bool started;

        protected DfuEngineFirmwareUpdater(IDevice device, string firmwareFile, Action dfuModeAction)
        {
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.dfuModeAction = dfuModeAction;
            fwUpdateModeVid = device.FirmwareUpdateModeVendorId.Value;
            fwUpdateModePid = device.FirmwareUpdateModeProductId.Value;
            DeviceFirmwareVersion = device.FirmwareVersion.Version;
            Initialize();
        }

        protected DfuEngineFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
        {
            if (recoverableDevice == null)
                throw new ArgumentNullException(nameof(recoverableDevice));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            fwUpdateModeVid = recoverableDevice.FirmwareUpdateModeVendorId.Value;
            fwUpdateModePid = recoverableDevice.FirmwareUpdateModeProductId.Value;
            Initialize();
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public int LanguagePackRegion { get; set; }

        public int LanguageCode { get; set; }

        public int TunePackRegion { get; set; }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public FirmwareVersion FirmwareFileVersion => FirmwareVersion.From(BuildVectorInfo?.MainVersion);

        public Version DeviceFirmwareVersion { get; }

        public FirmwareBuildVector BuildVectorInfo { get; private set; }

        /// <summary>
        /// The package must be for this device and hold a firmware image. It may hold the image in
        /// several languages; then one for LanguageCode must be there. The same version on the device is
        /// up to date only while up-to-date targets are skipped.
        /// </summary>
        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                if (preconditionStatus != PreconditionStatusCode.Success)
                {
                    return preconditionStatus;
                }

                if (ImageFile == null)
                {
                    return BuildVectorInfo.HasLanguageSpecificFirmwareFiles ? PreconditionStatusCode.LanguageNotFoundInBuildVector : PreconditionStatusCode.InvalidBuildVector;
                }

                return SkipSubtargetUpdateIfUpToDate && DeviceFirmwareVersion != null && DeviceFirmwareVersion.Equals(BuildVectorInfo.MainVersion)
                    ? PreconditionStatusCode.HaveSameVersion
                    : PreconditionStatusCode.Success;
            }
        }

        /// <summary>
        /// The firmware image for LanguageCode, or the only one when the package names no
        /// languages; null when there is none.
        /// </summary>
        private string ImageFile => BuildVectorInfo.FirmwareFiles.FirstOrDefault(file => file.ContentId == FirmwareBuildVector.ContentID.Firmware &&
            (!BuildVectorInfo.HasLanguageSpecificFirmwareFiles || file.LanguageId.GetValueOrDefault(0) == LanguageCode))?.Filename;

        public bool StartUpdate()
        {
            if (started || PreconditionStatus != PreconditionStatusCode.Success)
            {
                return false;
            }

            started = true;
            string imageFile = ImageFile;
            if (device != null)
            {
                try
                {
                    (dfuModeAction ?? device.EnterFwUpdateMode)();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Enter firmware update mode failed: " + e.Message);
                    return false;
                }

                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.RebootingDevice, false, "Switching device to firmware update mode");
            }

            Task.Run(() => Download(imageFile));
            return true;
        }

        /// <summary>
        /// Waiting for the device in update mode, the download, then the device's return to normal
        /// mode and the serial number change that may follow.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMilliseconds(UPDATE_MODE_DETECTION_TIMEOUT) + TimeSpan.FromMinutes(5);

        public void Dispose()
        {
            if (unzipTempFolder != null && Directory.Exists(unzipTempFolder))
            {
                try
                {
                    FileUtilities.DeleteFolder(unzipTempFolder);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Could not delete temporary folder: " + e.Message);
                }
            }

            unzipTempFolder = null;
        }

        private void Initialize()
        {
            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FileNotFound;
                return;
            }

            unzipTempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles");
            try
            {
                BuildVectorInfo = BuildVectorReader.Load(firmwareFile, unzipTempFolder);
            }
            catch (Exception e)
            {
                Trace.WriteLine("BuildVectorReader.Load exception: " + e.Message);
                preconditionStatus = PreconditionStatusCode.InvalidBuildVector;
                return;
            }

            preconditionStatus = BuildVectorInfo.IsUsbPidSupported(fwUpdateModePid) ? PreconditionStatusCode.Success : PreconditionStatusCode.FirmwareDoesNotMatchDevice;
        }

        private void Download(string imageFile)
        {
            var waited = Stopwatch.StartNew();
            while (!UsbUtilities.IsUsbDevicePresent(fwUpdateModeVid, fwUpdateModePid) || UsbUtilities.IsDriverInstallationInProgress())
            {
                if (waited.ElapsedMilliseconds > UPDATE_MODE_DETECTION_TIMEOUT && !UsbUtilities.IsDriverInstallationInProgress())
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DeviceNotFound, true, "Device not found in firmware update mode");
                    return;
                }

                Thread.Sleep(UPDATE_MODE_DETECTION_POLL_INTERVAL);
            }

            using var dfuApi = new DfuApi();
            if (!dfuApi.Download(fwUpdateModeVid, fwUpdateModePid, imageFile,
                    percent => ProgressChanged?.Invoke(percent, FirmwareUpdateProgressStatus.TransferringFile, false, "Downloading firmware")))
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failed, true, "Firmware download failed");
                return;
            }

            ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.NormalModeUpdateSuccessfullyCompleted, true, "Update completed");
        }
    }
}
