using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using SitelHidFwuWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a Sitel device (protocol 0x04) through the Sitel HID library: once the device is in
    /// firmware update mode it is opened there, the package's targets are written in update order
    /// (language and tune packs of the chosen regions only), and the device boots into normal mode.
    /// While up-to-date targets are skipped, only targets whose version differs from the device's are
    /// written. A device found in update mode (recovery) gets every target.
    /// </summary>
    public class SitelFirmwareUpdater : PackageFirmwareUpdater
    {
        private const int UPDATE_MODE_DETECTION_TIMEOUT = 120000;
        private const int DEVICE_PRESENT_TIMEOUT = 120000;
        private const int TARGET_DOWNLOAD_TIMEOUT = 300000;
        private const int REBOOT_TIMEOUT = 20000;

        private TaskCompletionSource<bool> step;
        private FirmwareUpdateProgressStatus failedStatus;
        private string failedMessage;
        private string currentTargetName;
        private int progressBase;
        private int progressShare;

        internal SitelFirmwareUpdater(IDevice device, string firmwareFile)
            : base(device, firmwareFile, null)
        {
        }

        internal SitelFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
            : base(recoverableDevice, firmwareFile)
        {
        }

        /// <summary>
        /// Success (UpdateIsNeeded) when there are targets to write. HaveSameVersion when every
        /// target is up to date while those are skipped. When headset targets are due and the
        /// dockable headset is not docked, they are left out: WillNotUpdateAsRequested when other
        /// targets remain, HeadsetNotDocked when none do.
        /// </summary>
        public override PreconditionStatusCode PreconditionStatus => CollectTargets(new Stack<UpdateTarget>());

        protected override int UpdateModeDetectionTimeout => UPDATE_MODE_DETECTION_TIMEOUT;

        /// <summary>
        /// Finding the device in update mode, opening it, each file's download and the reboot, then
        /// the device's return to normal mode.
        /// </summary>
        public override TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMilliseconds(UPDATE_MODE_DETECTION_TIMEOUT + DEVICE_PRESENT_TIMEOUT + REBOOT_TIMEOUT
            + TARGET_DOWNLOAD_TIMEOUT * Math.Max(1, BuildVectorInfo?.FirmwareFiles.Count ?? 0)) + TimeSpan.FromMinutes(2);

        protected override Action PrepareUpdate()
        {
            var targets = new Stack<UpdateTarget>();
            PreconditionStatusCode status = CollectTargets(targets);
            return status == PreconditionStatusCode.UpdateIsNeeded || status == PreconditionStatusCode.WillNotUpdateAsRequested ? () => Update(targets) : null;
        }

        /// <summary>
        /// Fills the stack with the targets to write, in update order, and tells whether the update
        /// can start (see PreconditionStatus). A requested region that the package has no pack for
        /// gives RegionNotFoundInBuildVector.
        /// </summary>
        private PreconditionStatusCode CollectTargets(Stack<UpdateTarget> targets)
        {
            if (LoadStatus != PreconditionStatusCode.Success)
            {
                return LoadStatus;
            }

            if (!SitelUpdateTargets.IsBuildVectorValidForGenericUpdate(BuildVectorInfo))
            {
                return PreconditionStatusCode.InvalidBuildVector;
            }

            if (IsRegionMissing(FirmwareBuildVector.ContentID.LanguagePack, LanguagePackRegion) || IsRegionMissing(FirmwareBuildVector.ContentID.TunePack, TunePackRegion))
            {
                return PreconditionStatusCode.RegionNotFoundInBuildVector;
            }

            if (Device == null || !SkipSubtargetUpdateIfUpToDate)
            {
                if (!SitelUpdateTargets.PushUpdateTargets(BuildVectorInfo, targets, LanguagePackRegion, TunePackRegion, false))
                {
                    return PreconditionStatusCode.InvalidBuildVector;
                }
            }
            else
            {
                PreconditionStatusCode status = SitelUpdateTargets.PushUpdateTargetsThatAreNotUpToDate(Device, BuildVectorInfo, targets, LanguagePackRegion, TunePackRegion, false);
                if (status != PreconditionStatusCode.Success || targets.Count == 0)
                {
                    return status != PreconditionStatusCode.Success ? status : PreconditionStatusCode.HaveSameVersion;
                }
            }

            if (Device != null && Device.HasDockableHeadset && targets.Any(target => target.HeadsetTarget) && !Device.IsHeadsetDocked())
            {
                SitelUpdateTargets.RemoveHeadsetUpdateTargets(targets);
                return targets.Count > 0 ? PreconditionStatusCode.WillNotUpdateAsRequested : PreconditionStatusCode.HeadsetNotDocked;
            }

            return PreconditionStatusCode.UpdateIsNeeded;
        }

        /// <summary>
        /// True when a region is requested and the package has packs of this kind, but none for it.
        /// </summary>
        private bool IsRegionMissing(FirmwareBuildVector.ContentID packContent, int region)
        {
            var packs = BuildVectorInfo.FirmwareFiles.Where(file => file.ContentId == packContent).ToList();
            return region != 0 && packs.Count > 0 && packs.All(file => file.RegionId.GetValueOrDefault(0) != region);
        }

        private void Update(Stack<UpdateTarget> targets)
        {
            var sitelFwuApi = new SitelHidFwUpdateApi();
            try
            {
                string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlario");
                sitelFwuApi.Init(CreateLogFile ? Path.Combine(Directory.CreateDirectory(logFolder).FullName, "SitelFwu") : null);
                sitelFwuApi.SetProgressHandler(OnProgress);
                sitelFwuApi.SetDevicePresentHandler(headsetPresent => step.TrySetResult(true));
                sitelFwuApi.SetDeviceAbsentHandler(() => Fail(FirmwareUpdateProgressStatus.DeviceRemoved, "Device removed"));
                if (!Run(() => sitelFwuApi.OpenDevice(FwUpdateModeVid, FwUpdateModePid), DEVICE_PRESENT_TIMEOUT,
                        FirmwareUpdateProgressStatus.FailedNoDevice, "Unable to open device in firmware update mode"))
                {
                    return;
                }

                progressShare = 100 / Math.Max(1, targets.Count);
                for (progressBase = 0; targets.Count > 0; progressBase += progressShare)
                {
                    UpdateTarget target = targets.Pop();
                    currentTargetName = $"{target.TargetName} {target.SubtargetName}".Trim() is string name && name.Length > 0 ? name : Path.GetFileName(target.Filename);
                    ReportProgress(progressBase, FirmwareUpdateProgressStatus.PreparingToTransfer, false, "Downloading " + currentTargetName);
                    if (!Run(() => sitelFwuApi.FirmwareUpdate(target.Target, target.Filename), TARGET_DOWNLOAD_TIMEOUT,
                            FirmwareUpdateProgressStatus.FailedToStartUpdate, "Downloading " + currentTargetName + " failed"))
                    {
                        return;
                    }
                }

                // The device leaves the bus while it reboots; that is no removal.
                sitelFwuApi.SetDeviceAbsentHandler(null);
                ReportProgress(100, FirmwareUpdateProgressStatus.RestartingDevice, false, "Returning device to normal mode");
                if (Run(() => { sitelFwuApi.BootNormal(); return true; }, REBOOT_TIMEOUT, FirmwareUpdateProgressStatus.FailedNoReboot, "Device did not reboot to normal mode"))
                {
                    ReportProgress(100, FirmwareUpdateProgressStatus.CompletedSuccessfully, true, "Update completed");
                }
            }
            finally
            {
                sitelFwuApi.SetProgressHandler(null);
                sitelFwuApi.SetDevicePresentHandler(null);
                sitelFwuApi.SetDeviceAbsentHandler(null);
                sitelFwuApi.CloseDevice();
                sitelFwuApi.Cleanup();
            }
        }

        /// <summary>
        /// Makes a library call and waits until the library reports its end. On a call that does
        /// not start, a timeout or a failure the library reports, the update ends with that failure.
        /// </summary>
        private bool Run(Func<bool> call, int timeout, FirmwareUpdateProgressStatus status, string message)
        {
            (failedStatus, failedMessage) = (status, message);
            step = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (call() && step.Task.Wait(timeout) && step.Task.Result)
            {
                return true;
            }

            ReportProgress(0, failedStatus, true, failedMessage);
            return false;
        }

        private void Fail(FirmwareUpdateProgressStatus status, string message)
        {
            (failedStatus, failedMessage) = (status, message);
            step.TrySetResult(false);
        }

        /// <summary>
        /// Called by the library: writing reports progress, verifying at 100 percent ends a target's
        /// download, DOWNLOAD_COMPLETE the reboot, and an error status ends the update.
        /// </summary>
        private void OnProgress(Status status, int percent)
        {
            switch (status)
            {
                case Status.DOWNLOAD_STARTED:
                case Status.MEMORY_ERASING:
                    break;
                case Status.MEMORY_WRITING:
                    ReportProgress(progressBase + percent * progressShare / 100, FirmwareUpdateProgressStatus.TransferringFile, false, "Writing " + currentTargetName);
                    break;
                case Status.MEMORY_VERIFYING:
                    if (percent == 100)
                    {
                        step.TrySetResult(true);
                    }

                    break;
                case Status.DOWNLOAD_COMPLETE:
                    step.TrySetResult(true);
                    break;
                default:
                    Fail(FirmwareUpdateProgressStatus.FailedLibraryError, status.ToString());
                    break;
            }
        }

        /// <summary>
        /// One file of the package to write, with its place in the update order.
        /// </summary>
        public class UpdateTarget
        {
            public UpdateTarget(int updateOrder, Target target, string filename, string targetName, string subtargetName, bool headsetTarget)
            {
                UpdateOrder = updateOrder;
                Target = target;
                Filename = filename;
                TargetName = targetName;
                SubtargetName = subtargetName;
                HeadsetTarget = headsetTarget;
            }

            public int UpdateOrder { get; }

            public Target Target { get; }

            public string Filename { get; }

            public string TargetName { get; }

            public string SubtargetName { get; }

            public bool HeadsetTarget { get; }
        }
    }
}
