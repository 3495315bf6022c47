namespace CytaDor.DeviceApis.FirmwareUpdate
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using FwBuildVectorReader;
    using UsbDeviceInformation;
    using SitelHidFwuWrapper;

    /// <summary>
    /// Timer threads, library callback threads and thread-pool state transitions all read and write
    /// the same fields; of these, only Cleanup takes a lock.
    /// </summary>
    public class SitelBootloaderAndFirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        #region dfu pids

        /// <summary>
        /// Each product has an update mode PID (the _DFU_PID constants) and, for most, a bootloader
        /// loader mode PID; the recovery constructor maps the second onto the first. MUNICH_CC has
        /// only an update mode PID here.
        /// </summary>
        private const int SAO_PAULO_DFU_PID = 0x2300;
        private const int SAO_PAULO_LOADER_LOADER_USB_PRODUCT_ID = 0x2FD;

        private const int SANTOS_DFU_PID = 0x2310;
        private const int SANTOS_LOADER_LOADER_USB_PRODUCT_ID = 0x2FC;

        private const int SANTANA_BASIC_DFU_PID = 0x2314;
        private const int SANTANA_BASIC_LOADER_LOADER_PID = 0x2FB;

        private const int SANTANA_ADVANCED_DFU_PID = 0x2318;
        private const int SANTANA_ADVANCED_LOADER_LOADER_PID = 0x2FA;

        private const int DUBLIN_BASIC_DFU_PID = 0x304;
        private const int DUBLIN_BASIC_LOADER_LOADER_USB_PRODUCT_ID = 0x2FE;

        private const int DUBLIN_ADVANCED_DFU_PID = 0x309;
        private const int DUBLIN_ADVANCED_LOADER_LOADER_USB_PRODUCT_ID = 0x2FF;

        private const int MUNICH_CC_DFU_PID = 0x2320;

        #endregion dfu pids

        /// <summary>
        /// Vendor ID used in every presence check and OpenDevice call; only the product ID changes
        /// between stages.
        /// </summary>
        private const int USB_VENDOR_ID = 0x0B0E;

        /// <summary>
        /// Highest library status value treated as known; OnProgress reports any value outside 0 to
        /// this as a library error.
        /// </summary>
        private const int MAX_KNOWN_SITEL_STATUS = 17;

        /// <summary>
        /// Serializes Cleanup, which can be reached from timer callbacks, thread-pool state
        /// transitions and Dispose at the same time.
        /// </summary>
        private readonly object cleanupLock;
        /// <summary>
        /// Product ID the device shows while it runs the bootloader loader; read from the build
        /// vector (0 when it gives none) or passed in directly.
        /// </summary>
        private readonly int bootloaderLoaderPid;
        private readonly string bootloaderLoaderHexFilename;
        private readonly string bootloaderHexFilename;

        /// <summary>
        /// Null in the recovery constructor, after Cleanup and after device removal; StartUpdate
        /// sends the mode switch commands only when it is non-null.
        /// </summary>
        private IDevice device;

        private string buildVectorFilename;
        private string firmwareFilename;
        private string unzipTempFolder;
        private string currentTargetName;
        private string sitelLogFilename;

        /// <summary>
        /// currentMainFlowState is the stage of the three-download sequence, nextDownloadState is
        /// the download OnDevicePresent enters once the device is open, and currentState follows
        /// the library's progress within one download.
        /// </summary>
        private MainFlowState currentMainFlowState;
        private MainFlowState nextDownloadState;
        private State currentState;
        private SitelHidFwUpdateApi sitelFwuApi = null;
        private PreconditionStatusCode preconditionStatus;

        private FirmwareBuildVector buildVector;
        /// <summary>
        /// Product ID of the device in firmware update mode; opened for the first and third
        /// downloads.
        /// </summary>
        private int fwUpdateModePid;

        /// <summary>
        /// Last error status from the library's progress callback, exposed as LibraryErrorCode.
        /// </summary>
        private int lastSitelErrorCode;
        /// <summary>
        /// Set to 3 in Initialize; OnProgress divides each download's percent by it so every
        /// download fills one third of the overall bar.
        /// </summary>
        private int totalDownloads;
        /// <summary>
        /// Base percent of the current download (0, 33 or 66).
        /// </summary>
        private int overallProgress;
        /// <summary>
        /// Highest percent reported so far, so writing progress never moves backwards.
        /// </summary>
        private int lastProgressPercent;
        /// <summary>
        /// Counts presence and open failures within one open round; reset to 0 before each round,
        /// and 30 ends the update.
        /// </summary>
        private int failedOpenDeviceAttempts;

        /// <summary>
        /// All timers are one-shot: created without a due time in StartUpdate and armed with
        /// Change(due, Infinite). Cleanup disposes and nulls them, which is why ticks use ?. when
        /// they rearm one.
        /// </summary>
        private Timer driverInstallationPollTimer = null;
        private Timer openDeviceRetryTimer = null;
        private Timer startFirmwareUpdateTimer = null;
        private Timer timerDevicePresentTimeout = null;
        private Timer timerRebootTimeout = null;
        private Timer timerDetectDevice = null;

        /// <summary>
        /// Target of EnterStateAsync; Initialize points it at EnterState.
        /// </summary>
        private StateTransitionDelegate stateTransitionHandler;

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public PreconditionStatusCode PreconditionStatus { get { return preconditionStatus; } }

        public Version FirmwareFileVersion { get; private set; }

        /// <summary>
        /// Explicit interface member that converts the System.Version from the build vector into a
        /// FirmwareVersion.
        /// </summary>
        FirmwareVersion IFirmwareUpdater.FirmwareFileVersion => FirmwareVersion.From(FirmwareFileVersion);

        public Version DeviceFirmwareVersion { get; private set; }

        public int LanguageCode { get; set; }


        public int LanguagePackRegion { get; set; }


        public int TunePackRegion { get; set; }

        public FirmwareBuildVector BuildVectorInfo { get { return this.buildVector; } }

        /// <summary>
        /// Always false here, so callers cannot skip an update based on this property.
        /// </summary>
        public bool IsFirmwareUpToDate { get { return false; } }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public bool IsCustomDriverRequired { get { return false; } }

        public bool IsAdminRightsRequiredForDriverInstallation { get { return false; } }

        public bool AllowNoDockedHeadset { get; set; }

        public bool HeadsetMustBeUndockedBeforeRecovery { get { return false; } }

        /// <summary>
        /// Status value of the last library error reported to OnProgress; stays 0 until one occurs.
        /// </summary>
        public int LibraryErrorCode { get { return this.lastSitelErrorCode; } }

        /// <summary>
        /// Loads the build vector through Initialize, then reads the bootloader loader PID and both
        /// bootloader hex file names from it. The readonly fields can only be set in a constructor,
        /// so this happens after Initialize returns.
        /// </summary>
        internal SitelBootloaderAndFirmwareUpdater(IDevice device, string buildVectorFilename)
        {
            // Constructor for regular firmware update
            this.device = device;
            this.buildVectorFilename = buildVectorFilename;

            this.cleanupLock = new object();

            this.Initialize();

            // BuildVectorInfo stays null when Initialize failed before loading. The hex file names
            // are then left null, and StartUpdate stops on the precondition status.
            if (BuildVectorInfo != null)
            {
                this.bootloaderLoaderPid = BuildVectorInfo.BootloaderLoaderPid.GetValueOrDefault();

                // First throws InvalidOperationException when the build vector lists no file with
                // this content ID, so the constructor throws instead of setting a precondition
                // status.
                this.bootloaderLoaderHexFilename = BuildVectorInfo.FirmwareFiles.First(file => file.ContentId == FirmwareBuildVector.ContentID.BootloaderLoaderHexFile).Filename;
                this.bootloaderHexFilename = BuildVectorInfo.FirmwareFiles.First(file => file.ContentId == FirmwareBuildVector.ContentID.BootloaderHexFile).Filename;
            }
        }

        /// <summary>
        /// Takes the bootloader loader PID and both hex file names from the caller and sets them
        /// before Initialize runs, so the build vector only supplies the firmware image and
        /// version.
        /// </summary>
        internal SitelBootloaderAndFirmwareUpdater(IDevice device, int bootloaderLoaderPid, string buildVectorFilename, string bootloaderLoaderHexFilename, string bootloaderHexFilename)
        {
            // Constructor for regular firmware update with hardcoded hex files
            this.device = device;
            this.bootloaderLoaderPid = bootloaderLoaderPid;
            this.buildVectorFilename = buildVectorFilename;
            this.bootloaderLoaderHexFilename = bootloaderLoaderHexFilename;
            this.bootloaderHexFilename = bootloaderHexFilename;

            this.cleanupLock = new object();

            this.Initialize();
        }

        /// <summary>
        /// For a device found in bootloader loader mode. There is no IDevice, so fwUpdateModePid is
        /// derived here from the reported product ID instead of being read in Initialize.
        /// </summary>
        internal SitelBootloaderAndFirmwareUpdater(IRecoverableDevice deviceToRecover, string buildVectorFilename)
        {
            // Constructor for bootloader loader recovery
            this.buildVectorFilename = buildVectorFilename;
            this.fwUpdateModePid = deviceToRecover.FirmwareUpdateModeProductId.Value;
            // Maps a bootloader loader PID to that product's update mode PID; for example,
            // SANTOS_LOADER_LOADER_USB_PRODUCT_ID becomes SANTOS_DFU_PID. A value that matches no
            // case stays unchanged and must then pass Initialize's list of update mode PIDs.
            switch (this.fwUpdateModePid)
            {
                case SAO_PAULO_LOADER_LOADER_USB_PRODUCT_ID:
                    this.fwUpdateModePid = SAO_PAULO_DFU_PID;
                    break;

                case SANTOS_LOADER_LOADER_USB_PRODUCT_ID:
                    this.fwUpdateModePid = SANTOS_DFU_PID;
                    break;

                case SANTANA_BASIC_LOADER_LOADER_PID:
                    this.fwUpdateModePid = SANTANA_BASIC_DFU_PID;
                    break;

                case SANTANA_ADVANCED_LOADER_LOADER_PID:
                    this.fwUpdateModePid = SANTANA_ADVANCED_DFU_PID;
                    break;

                case DUBLIN_BASIC_LOADER_LOADER_USB_PRODUCT_ID:
                    this.fwUpdateModePid = DUBLIN_BASIC_DFU_PID;
                    break;

                case DUBLIN_ADVANCED_LOADER_LOADER_USB_PRODUCT_ID:
                    this.fwUpdateModePid = DUBLIN_ADVANCED_DFU_PID;
                    break;

            }

            this.cleanupLock = new object();

            this.Initialize();

            if (BuildVectorInfo != null)
            {
                this.bootloaderLoaderPid = BuildVectorInfo.BootloaderLoaderPid.GetValueOrDefault();

                this.bootloaderLoaderHexFilename = BuildVectorInfo.FirmwareFiles.First(file => file.ContentId == FirmwareBuildVector.ContentID.BootloaderLoaderHexFile).Filename;
                this.bootloaderHexFilename = BuildVectorInfo.FirmwareFiles.First(file => file.ContentId == FirmwareBuildVector.ContentID.BootloaderHexFile).Filename;
            }
        }

        /// <summary>
        /// Checks that the instance is fresh, that preconditions hold and that both hex files
        /// exist, then starts the timer chain. Returns true once the chain is started, not when the
        /// update ends; the outcome arrives through ProgressChanged.
        /// </summary>
        public bool StartUpdate()
        {
            // An instance runs once. Cleanup sets buildVectorFilename to null, so any call after a
            // finished or failed run ends up here; a failed precondition is reported below.
            if (this.currentMainFlowState != MainFlowState.IDLE ||
                this.currentState != State.READY ||
                (this.buildVectorFilename == null && this.preconditionStatus == PreconditionStatusCode.OK))
            {
                // StartUpdate is already in progress. StartUpdate is called twice in the lifetime of an object.
                this.preconditionStatus = PreconditionStatusCode.NEW_INSTANCE_NEEDED;
                // Each failure path in this method reports through ProgressChanged with the final
                // flag set to true, calls Cleanup and then returns false.
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.Failed, true, "New instance required to start firmware update again");
                }

                this.Cleanup();
                return false;
            }

            // The counters are reset before the remaining checks, so a start that fails later
            // leaves them at zero.
            this.overallProgress = 0;
            this.lastProgressPercent = 0;
            this.failedOpenDeviceAttempts = 0;

            if (this.preconditionStatus != PreconditionStatusCode.OK)
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(
                        0, 
                        FirmwareUpdateProgressStatus.Failed, 
                        true, 
                        this.preconditionStatus == PreconditionStatusCode.FirmwareAlreadyUpToDate ? "Firmware is already up-to-date" : "Preconditions are not fulfilled");
                }

                this.Cleanup();
                return false;
            }

            // File.Exists returns false for a null path, so hex file names left null by a
            // constructor also end here.
            if (!File.Exists(this.bootloaderLoaderHexFilename) || !File.Exists(this.bootloaderHexFilename))
            {
                this.preconditionStatus = PreconditionStatusCode.FileNotFound;
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.Failed, true, "Bootloader files not found");
                }

                this.Cleanup();
                return false;
            }

            // Set before the device branch. In the normal path the device is first opened with
            // fwUpdateModePid, which OpenDeviceRetryTimerTick chooses because of this state.
            this.EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE);
            this.currentState = State.STARTED;

            this.sitelLogFilename = null;
            if (this.CreateLogFile)
            {
                // Log files go to a subfolder of the local application data folder.
                // sitelLogFilename stays null when CreateLogFile is false and is passed to the
                // library's Init as it is.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlario");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                this.sitelLogFilename = Path.Combine(folder, "SitelFwu");
            }

            // The library must exist before any timer is armed, because the ticks and callbacks
            // call into sitelFwuApi.
            this.InitializeSitelFwuLibrary();
            // Created without a due time, so no timer fires until a later Change call.
            this.startFirmwareUpdateTimer = new Timer(this.StartFirmwareUpdateTimerTick);
            this.timerDevicePresentTimeout = new Timer(this.TimerDevicePresentTimeoutTick);
            this.timerRebootTimeout = new Timer(this.TimerRebootTimeoutTick);
            this.openDeviceRetryTimer = new Timer(this.OpenDeviceRetryTimerTick);
            this.timerDetectDevice = new Timer(this.DetectDeviceTimerTick);
            this.driverInstallationPollTimer = new Timer(this.DriverInstallationPollTimerTick);

            if (this.device == null)
            {
                // No device instance: continue with a device already in update or bootloader loader mode
                if (UsbUtilities.IsUsbDevicePresent(USB_VENDOR_ID, this.fwUpdateModePid))
                {
                    // Device already in update mode: the run starts with the bootloader loader
                    // download, as in the normal path.
                    this.nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER_LOADER;
                    this.EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE);
                    // First driver check after one second, shorter than the normal path's five
                    // seconds because no mode switch was sent.
                    this.driverInstallationPollTimer.Change(1000, Timeout.Infinite);
                }
                else if (UsbUtilities.IsUsbDevicePresent(USB_VENDOR_ID, this.bootloaderLoaderPid))
                {
                    // Device already in bootloader loader mode: the first download is skipped and
                    // the bootloader is written next, with overallProgress still at 0.
                    this.nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER;
                    this.EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE);
                    this.driverInstallationPollTimer.Change(1000, Timeout.Infinite);
                }
                else
                {
                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedNoDevice, true, "No compatible device found");
                    }

                    this.Cleanup();
                    return false;
                }

                return true;
            }

            // The bandgap command below tells Santana to start its dynamic bootloader update sequence if required.
            // The update sequence consists of a sequence of firmware downloads, device reboots and device state
            // transitions. This all done internally in the device. So even if the command does not always triggers
            // a bootloader update, it is still safe to use it in all Santana updates.
            // Please note that this command is merely a bootloader update trigger command. No bandgap calibration
            // is done by this command.
            try
            {
                // If this call throws, the run ends before the enter-update-mode command is sent.
                this.device.SendGnpReadPacket(1, 16, new byte[] { 3, 48, 0, 0 });
                Trace.WriteLine("GNP_DECT_TEST_PRODUCTION.GN_TEST_BANDGAP.0.0 command sent to device");
            }
            catch (Exception)
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedToEnterUpdateMode, true, "Bootloader update preparation command failed");
                }

                this.Cleanup();
                return false;
            }

            try
            {
                // The device then leaves normal mode. From here on it is found again by product
                // ID, and this IDevice is not used for the update.
                this.device.EnterFwUpdateMode();
                System.Diagnostics.Trace.WriteLine("Command ENTER_FIRMWARE_UPDATE_MODE sent to device");
            }
            catch (Exception)
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedToEnterUpdateMode, true, "Enter firmware update mode command failed");
                }

                this.Cleanup();
                return false;
            }

            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(0, FirmwareUpdateProgressStatus.RebootingDevice, false, "Switching device to firmware update mode");
            }

            this.nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER_LOADER;
            // First driver check after five seconds. From there DriverInstallationPollTimerTick,
            // OpenDeviceRetryTimerTick and OnDevicePresent lead to the first download.
            this.driverInstallationPollTimer.Change(5000, Timeout.Infinite);

            return true;
        }

        /// <summary>
        /// Runs from each constructor and sets preconditionStatus. Each failed check records its
        /// code and calls Cleanup, which also nulls buildVectorFilename; the status becomes OK only
        /// after every check has passed.
        /// </summary>
        private void Initialize()
        {
            this.stateTransitionHandler = new StateTransitionDelegate(this.EnterState);
            this.EnterMainFlowState(MainFlowState.IDLE);
            this.currentState = State.READY;
            // Three downloads per run: bootloader loader, bootloader and firmware.
            this.totalDownloads = 3;

            if (!File.Exists(this.buildVectorFilename))
            {
                this.preconditionStatus = PreconditionStatusCode.FileNotFound;
                this.Cleanup();
                return;
            }

            // Validate our currently loaded PID
            if (this.device != null)
            {
                // Reading the PID can throw for an unsuitable device object, and that case is
                // reported as InvalidAddin.
                try
                {
                    // Get the PID for Firmware Update mode
                    this.fwUpdateModePid = this.device.FirmwareUpdateModeProductId.Value;
                }
                catch (Exception)
                {
                    this.preconditionStatus = PreconditionStatusCode.InvalidAddin;
                    this.Cleanup();
                    return;
                }
            }

            // Only these update mode PIDs are accepted. In the recovery path this checks the PID
            // mapped in the constructor.
            if (this.fwUpdateModePid != SAO_PAULO_DFU_PID && 
                this.fwUpdateModePid != SANTOS_DFU_PID &&
                this.fwUpdateModePid != SANTANA_BASIC_DFU_PID &&
                this.fwUpdateModePid != SANTANA_ADVANCED_DFU_PID &&
                this.fwUpdateModePid != DUBLIN_BASIC_DFU_PID &&
                this.fwUpdateModePid != DUBLIN_ADVANCED_DFU_PID &&
                this.fwUpdateModePid != MUNICH_CC_DFU_PID)
            {
                this.preconditionStatus = PreconditionStatusCode.IncompatibleProduct;
                this.Cleanup();
                return;
            }

            // Always read the build vector, into this instance's own folder.
            this.unzipTempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles-" + Guid.NewGuid().ToString("N"));
            try
            {
                this.buildVector = BuildVectorReader.Load(this.buildVectorFilename, this.unzipTempFolder);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("BuildVectorReader.Load exception: " + ex.Message);
                this.preconditionStatus = PreconditionStatusCode.InvalidBuildVector;
                this.Cleanup();
                return;
            }

            // The build vector must also list this PID, so a valid archive for another product is
            // rejected.
            if (!this.buildVector.IsUsbPidSupported(this.fwUpdateModePid))
            {
                this.preconditionStatus = PreconditionStatusCode.IncompatibleProduct;
                this.Cleanup();
                return;
            }

            // DeviceFirmwareVersion stays unset in the recovery path, where there is no device to
            // ask.
            this.FirmwareFileVersion = this.buildVector.MainVersion;
            if (this.device != null)
            {
                this.DeviceFirmwareVersion = this.device.FirmwareVersion.Version;
            }

            try
            {
                // The main firmware is the XmagFirmware entry for HandsetLeft. If that entry is
                // missing, First throws, and the case is reported as InvalidBuildVector.
                this.firmwareFilename = this.buildVector.FirmwareFiles.First(file => file.ContentId == FirmwareBuildVector.ContentID.XmagFirmware && file.TargetId == FirmwareBuildVector.TargetID.HandsetLeft).Filename;
            }
            catch (Exception)
            {
                this.preconditionStatus = PreconditionStatusCode.InvalidBuildVector;
                this.Cleanup();
                return;
            }

            this.preconditionStatus = PreconditionStatusCode.OK;
        }

        /// <summary>
        /// Creates a fresh library instance after closing any previous one. It is called at start
        /// and after each reboot, so every download stage opens the device anew. Only the progress
        /// handler is set here; the presence handlers are added on the first open attempt.
        /// </summary>
        private void InitializeSitelFwuLibrary()
        {
            if (this.sitelFwuApi != null)
            {
                 this.sitelFwuApi.CloseDevice();
                 this.sitelFwuApi.Cleanup();
                 this.sitelFwuApi = null;
            }

            this.sitelFwuApi = new SitelHidFwUpdateApi();

            this.sitelFwuApi.Init(this.sitelLogFilename);
            this.sitelFwuApi.SetProgressHandler(this.OnProgress);
        }

        /// <summary>
        /// Library callback after a successful open. The device present timeout is stopped and this
        /// handler is removed, so each open round starts at most one download.
        /// </summary>
        private void OnDevicePresent(bool headsetPresent)
        {
            this.timerDevicePresentTimeout?.Change(Timeout.Infinite, Timeout.Infinite);
            this.sitelFwuApi.SetDevicePresentHandler(null);
            Trace.WriteLine("OnDevicePresent, headsetPresent = " + headsetPresent);

            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.RebootComplete, false, "Device detected in firmware update mode");
            }

            // nextDownloadState was chosen in StartUpdate or at the last reboot.
            // StartFirmwareUpdateTimerTick reads the entered state one second later to pick the
            // hex file.
            this.EnterMainFlowState(this.nextDownloadState);
            this.startFirmwareUpdateTimer?.Change(1000, Timeout.Infinite);
        }

        /// <summary>
        /// Only a removal during an active download fails the run. In COMPLETED, REBOOTED, DONE or
        /// READY the device is expected to disconnect, and the event is ignored.
        /// </summary>
        private void OnDeviceAbsent()
        {
            Trace.WriteLine(String.Format("OnDeviceAbsent callback from SitelHidFwu DLL. currentState: {0}", this.currentState));
            
            if (this.currentState == State.STARTED || 
                this.currentState == State.CHECKING || 
                this.currentState == State.ERASING ||
                this.currentState == State.WRITING || 
                this.currentState == State.VERIFYING)
            {
                this.device = null;
                // Stops a download that has not begun yet, so no write starts on a removed device.
                this.startFirmwareUpdateTimer?.Change(Timeout.Infinite, Timeout.Infinite);

                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.DeviceRemoved, true, "Device removed");
                }

                this.EnterStateAsync(State.FAILED);
            }
        }

        private void EnterMainFlowState(MainFlowState newState)
        {
            System.Diagnostics.Trace.WriteLine("Entering main flow state: " + newState);

            this.currentMainFlowState = newState;
        }

        private void EnterStateAsync(State newState)
        {
            // The transition runs on a thread-pool task. The library
            // callback therefore returns before Sleep, BootNormal or Cleanup run, and transitions
            // can interleave with further OnProgress calls.
            Task.Run(() => this.stateTransitionHandler(newState));
        }

        /// <summary>
        /// Runs on a thread-pool task through EnterStateAsync and acts on COMPLETED, REBOOTED and
        /// FAILED; any other state only updates currentState.
        /// </summary>
        private void EnterState(State newState)
        {
            System.Diagnostics.Trace.WriteLine("Entering state: " + newState);

            // FAILED is terminal. Later transitions from delayed callbacks are dropped, including
            // a second FAILED, so Cleanup runs once from this path.
            if (this.currentState == State.FAILED)
            {
                // Don't change state from Failed
                return;
            }

            this.currentState = newState;

            switch (newState)
            {
                case State.COMPLETED:
                    System.Diagnostics.Trace.WriteLine("Calling BootNormal");

                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(this.lastProgressPercent, FirmwareUpdateProgressStatus.RestartingDevice, false, "Returning device to normal mode");
                    }

                    // The absent handler is removed first, so the disconnect caused by BootNormal
                    // does not reach OnDeviceAbsent.
                    this.sitelFwuApi.SetDeviceAbsentHandler(null);
                    Thread.Sleep(1000);

                    this.sitelFwuApi.BootNormal();

                    System.Diagnostics.Trace.WriteLine("Starting timerRebootTimeout - will fire after 20 seconds if device has not rebooted");
                    // DOWNLOAD_COMPLETE in OnProgress stops this timer; if the timer fires first,
                    // TimerRebootTimeoutTick ends the run.
                    this.timerRebootTimeout?.Change(20000, Timeout.Infinite); // Wait 20 seconds for device to reboot normally
                    break;

                case State.REBOOTED:
                    this.currentState = State.DONE; // To avoid unintentional state changes

                    // The stage that just finished decides the next one. After each of the first
                    // two downloads the library is recreated, the next mode's PID is polled every
                    // three seconds within a two-minute limit, and the base progress rises by a
                    // third.
                    switch (this.currentMainFlowState)
                    {
                        case MainFlowState.DOWNLOADING_BOOTLOADER_LOADER:
                            this.nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER;
                            this.InitializeSitelFwuLibrary();
                            this.EnterMainFlowState(MainFlowState.DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE);
                            this.timerDetectDevice?.Change(3000, Timeout.Infinite);
                            this.timerDevicePresentTimeout?.Change(120000, Timeout.Infinite);
                            // 33 and 66 are 100 / totalDownloads rounded down, multiplied by the
                            // number of finished downloads.
                            this.overallProgress = 33;
                            this.lastProgressPercent = 33;
                            break;

                        case MainFlowState.DOWNLOADING_BOOTLOADER:
                            this.nextDownloadState = MainFlowState.DOWNLOADING_FIRMWARE;
                            this.InitializeSitelFwuLibrary();
                            this.EnterMainFlowState(MainFlowState.DETECTING_DEVICE_IN_UPDATE_MODE);
                            this.timerDetectDevice?.Change(3000, Timeout.Infinite);
                            this.timerDevicePresentTimeout?.Change(120000, Timeout.Infinite);
                            this.overallProgress = 66;
                            this.lastProgressPercent = 66;
                            break;

                        case MainFlowState.DOWNLOADING_FIRMWARE:
                            // Close current device and cleanup, but do it now because device is currently in
                            // an inconsistent state towards the host. If device is removed at this time we would
                            // otherwise get an unwanted DeviceRemoved progressed notification.
                            this.sitelFwuApi.SetDevicePresentHandler(null);
                            this.sitelFwuApi.SetDeviceAbsentHandler(null);
                            this.sitelFwuApi.SetProgressHandler(null);
                            this.sitelFwuApi.CloseDevice();
                            this.sitelFwuApi.Cleanup();
                            this.sitelFwuApi = null;
                            // 100 is reported here directly, not through OnProgress, because the
                            // library instance has just been released.
                            if (this.ProgressChanged != null)
                            {
                                this.ProgressChanged(100, FirmwareUpdateProgressStatus.CompletedSuccessfully, true, "Update completed");
                            }
                            break;
                    }

                    break;

                // Nothing is reported here; each caller that requests FAILED sends its own failure
                // message first.
                case State.FAILED:
                    this.Cleanup();
                    break;
            }
        }

        /// <summary>
        /// Progress callback from the library for the current download. It sets currentState
        /// directly for in-progress statuses and requests COMPLETED, REBOOTED or FAILED through
        /// EnterStateAsync, so those transitions run after this callback returns.
        /// </summary>
        private void OnProgress(Status status, int percent)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("OnProgress: status: {0}, percent: {1}", status, percent));

            switch (status)
            {
                case SitelHidFwuWrapper.Status.DOWNLOAD_STARTED:
                    // Each phase message is sent once, when the status first changes; repeated
                    // callbacks in the same phase only update state.
                    if (this.currentState != State.CHECKING)
                    {
                        this.currentState = State.CHECKING;
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(this.lastProgressPercent, FirmwareUpdateProgressStatus.Preparing, false, "Checking existing firmware");
                        }
                    }

                    if (percent == 100)
                    {
                        // This case can occur if a firmware update is triggered when the device does not contain a valid existing firmware
                        this.EnterStateAsync(State.COMPLETED);
                    }
                    break;

                case SitelHidFwuWrapper.Status.MEMORY_ERASING:
                    if (this.currentState != State.ERASING)
                    {
                        this.currentState = State.ERASING;
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(this.lastProgressPercent, FirmwareUpdateProgressStatus.Erasing, false, "Erasing existing firmware");
                        }
                    }

                    break;

                case SitelHidFwuWrapper.Status.MEMORY_WRITING:
                    // Unlike the other phases, every writing callback reports progress.
                    this.currentState = State.WRITING;
                    if (this.ProgressChanged != null)
                    {
                        // Scales this download's percent into its third. For example, in the
                        // second download (base 33), 60 percent gives 33 + 60 / 3 = 53, while 100
                        // percent gives 66. Math.Max keeps the value from dropping below what was
                        // already reported.
                        int progress = Math.Max(this.lastProgressPercent, this.overallProgress + percent / this.totalDownloads);
                        this.lastProgressPercent = progress;
                        this.ProgressChanged(progress, FirmwareUpdateProgressStatus.Preparing, false, "Writing " + this.currentTargetName);
                    }
                    break;

                case SitelHidFwuWrapper.Status.MEMORY_VERIFYING:
                    if (this.currentState != State.VERIFYING)
                    {
                        this.currentState = State.VERIFYING;
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(this.lastProgressPercent, FirmwareUpdateProgressStatus.Preparing, false, "Verifying " + this.currentTargetName);
                        }
                    }

                    // Verification at 100 percent ends the download; COMPLETED then sends the
                    // device back to normal mode.
                    if (percent == 100)
                    {
                        this.EnterStateAsync(State.COMPLETED);
                    }

                    break;

                case SitelHidFwuWrapper.Status.DOWNLOAD_COMPLETE:
                    // The device reported completion after BootNormal, so the reboot timeout is
                    // cancelled before REBOOTED starts the next stage.
                    this.timerRebootTimeout?.Change(Timeout.Infinite, Timeout.Infinite);
                    this.EnterStateAsync(State.REBOOTED);
                    break;

                case SitelHidFwuWrapper.Status.ERROR_MODEL_NUMBER:
                case SitelHidFwuWrapper.Status.ERROR_UPGRADE_NOT_ALLOWED:
                case SitelHidFwuWrapper.Status.ERROR_HALT_FAIL:
                case SitelHidFwuWrapper.Status.ERROR_UNDEFINED:
                case SitelHidFwuWrapper.Status.ERROR_MEMCHECKSUM:
                case SitelHidFwuWrapper.Status.ERROR_SYSTEM:
                case SitelHidFwuWrapper.Status.ERROR_OUT_OF_MEMORY:
                    // Stored before reporting, so a ProgressChanged handler can already read it
                    // through LibraryErrorCode.
                    this.lastSitelErrorCode = (int)status;
                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedLibraryError, true, status.ToString());
                    }

                    this.EnterStateAsync(State.FAILED);
                    break;

                default:
                    // Statuses outside the known range are treated as library errors
                    if ((int)status < 0 || (int)status > MAX_KNOWN_SITEL_STATUS)
                    {
                        this.lastSitelErrorCode = (int)status;
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedLibraryError, true, status.ToString());
                        }

                        this.EnterStateAsync(State.FAILED);
                    }

                    // Known statuses within 0 to MAX_KNOWN_SITEL_STATUS that have no case above
                    // reach this point with no effect.
                    break;
            }
        }

        /// <summary>
        /// Waits while the operating system installs a driver, rechecking every five seconds with
        /// no limit. Once no installation is running, it starts a new open round one second later
        /// with the attempt counter reset.
        /// </summary>
        private void DriverInstallationPollTimerTick(object state)
        {
            Trace.WriteLine("DriverInstallationPollTimerTick called");
            if (!UsbUtilities.IsDriverInstallationInProgress())
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.DetectingDeviceInUpdateMode, false, "Detecting device in firmware update mode");
                }

                this.failedOpenDeviceAttempts = 0;
                this.openDeviceRetryTimer?.Change(1000, Timeout.Infinite);
            }
            else
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.WaitingForFirmwareUpdateDriver, false, "Loading firmware update driver");
                }

                this.driverInstallationPollTimer?.Change(5000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// One attempt in an open round: checks that a device with the current mode's PID is
        /// present, then opens it. Presence and open failures share one counter; 30 attempts, the
        /// first after one second and the rest four seconds apart, end the run about 117 seconds
        /// into the round.
        /// </summary>
        private void OpenDeviceRetryTimerTick(object state)
        {
            Trace.WriteLine("OpenDeviceRetryTimerTick called");
            // The next state will be either OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE or OPENING_DEVICE_IN_UPDATE_MODE
            if (this.failedOpenDeviceAttempts == 0)
            {
                // Handlers are registered once per round, on the first attempt; OnDevicePresent
                // removes the present handler again after it fires.
                this.sitelFwuApi.SetDevicePresentHandler(this.OnDevicePresent);
                this.sitelFwuApi.SetDeviceAbsentHandler(this.OnDeviceAbsent);
            }

            // Only the bootloader loader opening state uses bootloaderLoaderPid; the update mode
            // PID serves the first and third downloads.
            var pid = this.currentMainFlowState == MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE ? this.bootloaderLoaderPid : this.fwUpdateModePid;

            if (!UsbUtilities.IsUsbDevicePresent(USB_VENDOR_ID, pid))
            {
                this.failedOpenDeviceAttempts++;
                if (this.failedOpenDeviceAttempts < 30)
                {
                    Trace.WriteLine(String.Format("Detecting device in update mode (iteration {0} of {1})", this.failedOpenDeviceAttempts, 30));
                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.DetectingDeviceInUpdateMode, false, "Opening device in firmware update mode");
                    }

                    this.openDeviceRetryTimer?.Change(4000, Timeout.Infinite);
                }
                else
                {
                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedNoDevice, true, "Max. device open retries reached");
                    }

                    this.Cleanup();
                }

                return;
            }

            // When opening fails, presence is checked again. A device that has gone ends the run
            // as removed, and one that is still present counts as a failed attempt.
            if (!this.sitelFwuApi.OpenDevice(USB_VENDOR_ID, pid))
            {
                if (!UsbUtilities.IsUsbDevicePresent(USB_VENDOR_ID, pid))
                {
                    if (this.ProgressChanged != null)
                    {
                        this.ProgressChanged(0, FirmwareUpdateProgressStatus.DeviceRemoved, true, "Device removed");
                    }

                    this.Cleanup();
                }
                else
                {
                    this.failedOpenDeviceAttempts++;
                    if (this.failedOpenDeviceAttempts < 30)
                    {
                        Trace.WriteLine(String.Format("OpenDevice failed in attempt {0} of {1}", this.failedOpenDeviceAttempts, 30));
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.DetectingDeviceInUpdateMode, false, "Opening device in firmware update mode");
                        }

                        this.openDeviceRetryTimer?.Change(4000, Timeout.Infinite);
                    }
                    else
                    {
                        if (this.ProgressChanged != null)
                        {
                            this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedNoDevice, true, "Max. device open retries reached");
                        }

                        this.Cleanup();
                    }
                }
            }
            else
            {
                // Open device succeeded to start DevicePresent watcher
                Trace.WriteLine("OpenDevice() succeeded - now waiting for DevicePresent callback, timerDevicePresentTimeout is started.");
                // The round now ends either through OnDevicePresent, which stops this timer, or
                // after two minutes through TimerDevicePresentTimeoutTick.
                this.timerDevicePresentTimeout?.Change(120000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Starts the download chosen by currentMainFlowState, which OnDevicePresent set one second
        /// earlier; in any other state path stays empty. It returns without acting when Cleanup has
        /// already released the library.
        /// </summary>
        private void StartFirmwareUpdateTimerTick(object state)
        {
            Trace.WriteLine("StartFirmwareUpdateTimerTick called");
            string path = string.Empty;

            if (this.sitelFwuApi == null)
            {
                return;
            }

            switch (this.currentMainFlowState)
            {
                case MainFlowState.DOWNLOADING_BOOTLOADER_LOADER:
                    this.currentTargetName = "bootloader loader";
                    path = this.bootloaderLoaderHexFilename;
                    break;

                case MainFlowState.DOWNLOADING_BOOTLOADER:
                    this.currentTargetName = "bootloader";
                    path = this.bootloaderHexFilename;
                    break;

                case MainFlowState.DOWNLOADING_FIRMWARE:
                    this.currentTargetName = "firmware";
                    path = this.firmwareFilename;
                    break;
            }

            if (this.sitelFwuApi == null)
            {
                return;
            }

            // A false result means the library did not start the download; otherwise the results
            // arrive later through OnProgress.
            if (!this.sitelFwuApi.FirmwareUpdate(Target.TARGET_MAIN, path))
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedToStartUpdate, true, "Start firmware update failed");
                }

                this.EnterStateAsync(State.FAILED);
            }
            else
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(this.overallProgress, FirmwareUpdateProgressStatus.Preparing, false, "Downloading " + this.currentTargetName);
                }
            }
        }

        /// <summary>
        /// Fires when no DevicePresent callback or detection arrived within two minutes. It ends
        /// the run through Cleanup directly, without entering FAILED.
        /// </summary>
        private void TimerDevicePresentTimeoutTick(object state)
        {
            Trace.WriteLine("TimerDevicePresentTimeoutTick called");
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedNoDevice, true, "Unable to detect device in firmware update mode");
            }

            this.Cleanup();
        }

        /// <summary>
        /// While a driver installation is in progress, the 20-second reboot limit is extended in
        /// five-second steps with no upper bound.
        /// </summary>
        private void TimerRebootTimeoutTick(object state)
        {
            Trace.WriteLine("TimerRebootTimeoutTick called");
            if (UsbUtilities.IsDriverInstallationInProgress())
            {
                this.timerRebootTimeout?.Change(5000, Timeout.Infinite);
                return;
            }

            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(0, FirmwareUpdateProgressStatus.FailedNoReboot, true, "Device did not reboot to normal mode");
            }

            this.Cleanup();
        }

        /// <summary>
        /// After a reboot, polls every three seconds for the PID of the next mode. The two-minute
        /// timerDevicePresentTimeout armed in EnterState ends the run if that PID never appears.
        /// Outside the two detecting states pid stays 0 and the tick does nothing.
        /// </summary>
        private void DetectDeviceTimerTick(object state)
        {
            Trace.WriteLine("DetectDeviceTimerTick called");

            int pid = 0;
            MainFlowState nextState = MainFlowState.IDLE;
            switch (this.currentMainFlowState)
            {
                case MainFlowState.DETECTING_DEVICE_IN_UPDATE_MODE:
                    pid = this.fwUpdateModePid;
                    nextState = MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE;
                    break;

                case MainFlowState.DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE:
                    pid = this.bootloaderLoaderPid;
                    nextState = MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE;
                    break;

                default:
                    break;
            }

            if (pid != 0)
            {
                if (UsbUtilities.IsUsbDevicePresent(USB_VENDOR_ID, pid))
                {
                    // Device found: the detection limit is stopped and the opening state is set
                    // for OpenDeviceRetryTimerTick. The driver check then runs after half a second
                    // and resumes the same chain that StartUpdate begins.
                    this.timerDevicePresentTimeout?.Change(Timeout.Infinite, Timeout.Infinite);
                    Trace.WriteLine(String.Format("Device detected with PID 0x{0:X04}, next state: {1}", pid, nextState));
                    this.EnterMainFlowState(nextState);
                    this.driverInstallationPollTimer?.Change(500, Timeout.Infinite);
                }
                else
                {
                    this.timerDetectDevice?.Change(3000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Always accepts the attached device; this updater runs no check after the update.
        /// </summary>
        public bool OnDeviceAttachedAfterUpdate(IDevice device)
        {
            return true;
        }

        /// <summary>
        /// Releases everything this instance holds. It can run more than once, because each
        /// resource is released once and then nulled, so later calls skip it.
        /// </summary>
        private void Cleanup()
        {
            lock (this.cleanupLock)
            {
                if (this.driverInstallationPollTimer != null)
                {
                    this.driverInstallationPollTimer.Dispose();
                    this.driverInstallationPollTimer = null;
                }

                if (this.openDeviceRetryTimer != null)
                {
                    this.openDeviceRetryTimer.Dispose();
                    this.openDeviceRetryTimer = null;
                }

                if (this.startFirmwareUpdateTimer != null)
                {
                    this.startFirmwareUpdateTimer.Dispose();
                    this.startFirmwareUpdateTimer = null;
                }

                if (this.timerDevicePresentTimeout != null)
                {
                    this.timerDevicePresentTimeout.Dispose();
                    this.timerDevicePresentTimeout = null;
                }

                if (this.timerRebootTimeout != null)
                {
                    this.timerRebootTimeout.Dispose();
                    this.timerRebootTimeout = null;
                }

                if (this.timerDetectDevice != null)
                {
                    this.timerDetectDevice.Dispose();
                    this.timerDetectDevice = null;
                }

                // A null buildVectorFilename is what StartUpdate later uses to refuse a second
                // run.
                this.device = null;
                this.buildVectorFilename = null;
                this.firmwareFilename = null;

                // Handlers are removed before the device is closed, so the library holds no
                // handlers of this instance during teardown.
                if (this.sitelFwuApi != null)
                {
                    this.sitelFwuApi.SetDevicePresentHandler(null);
                    this.sitelFwuApi.SetDeviceAbsentHandler(null);
                    this.sitelFwuApi.SetProgressHandler(null);
                    this.sitelFwuApi.CloseDevice();
                    this.sitelFwuApi.Cleanup();
                    this.sitelFwuApi = null;
                }

                if (this.unzipTempFolder != null)
                {
                    if (Directory.Exists(this.unzipTempFolder))
                    {
                        // A failure to delete the extracted files is ignored, so it does not stop
                        // the rest of Cleanup.
                        try
                        {
                            FileUtilities.DeleteFolder(this.unzipTempFolder);
                        }
                        catch { }
                    }

                    this.unzipTempFolder = null;
                }
            }
        }

        /// <summary>
        /// Same as Cleanup. Timers, the library and the temp folder are released even if
        /// StartUpdate was never called.
        /// </summary>
        public void Dispose()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Three downloads, each with up to two minutes to find the device and two to open it, then
        /// the device's return to normal mode.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMinutes(20);

        /// <summary>
        /// Stages of a run. The update mode and the bootloader loader mode each have a detect step
        /// and an open step before a download.
        /// </summary>
        private enum MainFlowState
        {
            IDLE,
            DETECTING_DEVICE_IN_UPDATE_MODE,
            OPENING_DEVICE_IN_UPDATE_MODE,
            DOWNLOADING_BOOTLOADER_LOADER,
            DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE,
            OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE,
            DOWNLOADING_BOOTLOADER,
            DOWNLOADING_FIRMWARE
        }

        /// <summary>
        /// Per-download state, set by OnProgress and EnterState. FAILED blocks further transitions,
        /// and DONE is set once REBOOTED has been handled; OnDeviceAbsent ignores DONE.
        /// </summary>
        private enum State
        {
            READY,
            STARTED,
            CHECKING,
            ERASING,
            WRITING,
            VERIFYING,
            COMPLETED,
            REBOOTED,
            FAILED,
            DONE
        }

        /// <summary>
        /// Signature of EnterState, invoked through stateTransitionHandler.
        /// </summary>
        private delegate void StateTransitionDelegate(State newState);
    }
}
