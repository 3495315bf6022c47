using System;
using System.Linq;
using CytaDor.DeviceApis.FwBuildVectorReader;
using DfuEngineWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a device through the DFU engine: once the device is in firmware update mode, the
    /// package's firmware image is downloaded into it and it resets into normal mode.
    /// </summary>
    public abstract class DfuEngineFirmwareUpdater : PackageFirmwareUpdater
    {
        private const int UPDATE_MODE_DETECTION_TIMEOUT = 30000;

        protected DfuEngineFirmwareUpdater(IDevice device, string firmwareFile, Action dfuModeAction)
            : base(device, firmwareFile, dfuModeAction)
        {
        }

        protected DfuEngineFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
            : base(recoverableDevice, firmwareFile)
        {
        }

        /// <summary>
        /// The package must be for this device and hold a firmware image. It may hold the image in
        /// several languages; then one for LanguageCode must be there. The same version on the device is
        /// up to date only while up-to-date targets are skipped.
        /// </summary>
        public override PreconditionStatusCode PreconditionStatus
        {
            get
            {
                if (LoadStatus != PreconditionStatusCode.Success)
                {
                    return LoadStatus;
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

        protected override int UpdateModeDetectionTimeout => UPDATE_MODE_DETECTION_TIMEOUT;

        /// <summary>
        /// The firmware image for LanguageCode, or the only one when the package names no
        /// languages; null when there is none.
        /// </summary>
        private string ImageFile => BuildVectorInfo.FirmwareFiles.FirstOrDefault(file => file.ContentId == FirmwareBuildVector.ContentID.Firmware &&
            (!BuildVectorInfo.HasLanguageSpecificFirmwareFiles || file.LanguageId.GetValueOrDefault(0) == LanguageCode))?.Filename;

        /// <summary>
        /// Waiting for the device in update mode, the download, then the device's return to normal
        /// mode and the serial number change that may follow.
        /// </summary>
        public override TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMilliseconds(UPDATE_MODE_DETECTION_TIMEOUT) + TimeSpan.FromMinutes(5);

        protected override Action PrepareUpdate()
        {
            if (PreconditionStatus != PreconditionStatusCode.Success)
            {
                return null;
            }

            string imageFile = ImageFile;
            return () => Download(imageFile);
        }

        private void Download(string imageFile)
        {
            using var dfuApi = new DfuApi();
            if (!dfuApi.Download(FwUpdateModeVid, FwUpdateModePid, imageFile,
                    percent => ReportProgress(percent, FirmwareUpdateProgressStatus.TransferringFile, false, "Downloading firmware")))
            {
                ReportProgress(0, FirmwareUpdateProgressStatus.Failed, true, "Firmware download failed");
                return;
            }

            ReportProgress(100, FirmwareUpdateProgressStatus.NormalModeUpdateSuccessfullyCompleted, true, "Update completed");
        }
    }
}
