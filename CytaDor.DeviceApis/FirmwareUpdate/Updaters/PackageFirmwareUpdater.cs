using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// The steps the DFU-engine and Sitel updaters share: the package is unpacked and must be for
    /// the device's update-mode product id; the device is switched to firmware update mode (a
    /// device found in update mode, for recovery, already is) and waited for there before the
    /// update proper runs in the background. An instance runs once.
    /// </summary>
    public abstract class PackageFirmwareUpdater : IFirmwareUpdater
    {
        private const int UPDATE_MODE_DETECTION_POLL_INTERVAL = 500;

        private readonly Action dfuModeAction;
        private readonly string firmwareFile;
        private string unzipTempFolder;
        private bool started;

        protected PackageFirmwareUpdater(IDevice device, string firmwareFile, Action dfuModeAction)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.dfuModeAction = dfuModeAction;
            FwUpdateModeVid = device.FirmwareUpdateModeVendorId.Value;
            FwUpdateModePid = device.FirmwareUpdateModeProductId.Value;
            DeviceFirmwareVersion = device.FirmwareVersion.Version;
            Initialize();
        }

        protected PackageFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
        {
            if (recoverableDevice == null)
                throw new ArgumentNullException(nameof(recoverableDevice));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            FwUpdateModeVid = recoverableDevice.FirmwareUpdateModeVendorId.Value;
            FwUpdateModePid = recoverableDevice.FirmwareUpdateModeProductId.Value;
            Initialize();
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public int LanguagePackRegion { get; set; }

        public int LanguageCode { get; set; }

        public int TunePackRegion { get; set; }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public abstract PreconditionStatusCode PreconditionStatus { get; }

        public FirmwareVersion FirmwareFileVersion => FirmwareVersion.From(BuildVectorInfo?.MainVersion);

        public Version DeviceFirmwareVersion { get; }

        public FirmwareBuildVector BuildVectorInfo { get; private set; }

        /// <summary>
        /// The device in normal mode; null for a device found in update mode.
        /// </summary>
        protected IDevice Device { get; }

        protected int FwUpdateModeVid { get; }

        protected int FwUpdateModePid { get; }

        /// <summary>
        /// Success once the package is unpacked and is for this device; FileNotFound,
        /// InvalidBuildVector or FirmwareDoesNotMatchDevice otherwise.
        /// </summary>
        protected PreconditionStatusCode LoadStatus { get; private set; }

        /// <summary>
        /// How long the device may take to show up in firmware update mode.
        /// </summary>
        protected abstract int UpdateModeDetectionTimeout { get; }

        public bool StartUpdate()
        {
            if (started)
            {
                return false;
            }

            Action update = PrepareUpdate();
            if (update == null)
            {
                return false;
            }

            started = true;
            if (Device != null)
            {
                try
                {
                    (dfuModeAction ?? Device.EnterFwUpdateMode)();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Enter firmware update mode failed: " + e.Message);
                    return false;
                }

                ReportProgress(0, FirmwareUpdateProgressStatus.RebootingDevice, false, "Switching device to firmware update mode");
            }

            Task.Run(() =>
            {
                if (WaitForUpdateMode())
                {
                    update();
                }
            });
            return true;
        }

        public abstract TimeSpan GetMaxUpdateTimeout();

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

        /// <summary>
        /// The update proper, to run once the device is in firmware update mode; null when the
        /// update cannot start.
        /// </summary>
        protected abstract Action PrepareUpdate();

        protected void ReportProgress(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            ProgressChanged?.Invoke(percentCompleted, status, updateEnded, message);
        }

        private void Initialize()
        {
            if (!File.Exists(firmwareFile))
            {
                LoadStatus = PreconditionStatusCode.FileNotFound;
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
                LoadStatus = PreconditionStatusCode.InvalidBuildVector;
                return;
            }

            LoadStatus = BuildVectorInfo.IsUsbPidSupported(FwUpdateModePid) ? PreconditionStatusCode.Success : PreconditionStatusCode.FirmwareDoesNotMatchDevice;
        }

        /// <summary>
        /// Waits, while a driver installs without limit, for the device in firmware update mode;
        /// reports DeviceNotFound when it does not come.
        /// </summary>
        private bool WaitForUpdateMode()
        {
            var waited = Stopwatch.StartNew();
            while (!UsbUtilities.IsUsbDevicePresent(FwUpdateModeVid, FwUpdateModePid) || UsbUtilities.IsDriverInstallationInProgress())
            {
                if (waited.ElapsedMilliseconds > UpdateModeDetectionTimeout && !UsbUtilities.IsDriverInstallationInProgress())
                {
                    ReportProgress(0, FirmwareUpdateProgressStatus.DeviceNotFound, true, "Device not found in firmware update mode");
                    return false;
                }

                Thread.Sleep(UPDATE_MODE_DETECTION_POLL_INTERVAL);
            }

            return true;
        }
    }
}
