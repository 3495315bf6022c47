/*
 * Runs an over-the-air firmware update of a target reached through a dongle. The image comes
 * either from a single DFU file or from a zip build vector that holds one or more partition files.
 * The constructor checks the image and device through Initialize. StartUpdate then checks
 * language, battery and up-to-date status, and StartUpdateOfNextPartition selects a partition and
 * starts a flash erase. From there EnterState's state machine, driven by GNP events passed through
 * a work queue and by three one-shot timers, writes CRC info, streams chunks in preload windows,
 * awaits verification and repeats per partition before the device applies the image.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class DranebexOtaFirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        public event FirmwareUpdateProgressHandler ProgressChanged;

        #region Constants

        /// <summary>
        /// Timeouts in milliseconds, used both as one-shot Timer due times and as AutoResetEvent
        /// wait limits.
        /// </summary>
        private const int FLASH_ERASED_EVENT_TIMEOUT_MS = 60000;
        /// <summary>
        /// Payload bytes per chunk; TransferNextFileChunk adds a 5-byte header, so a full packet is
        /// 57 bytes.
        /// </summary>
        private const int TRANSFER_CHUNK_SIZE = 52;
        private const int TRANSFER_VERIFIED_EVENT_TIMEOUT_MS = 30000;
        private const int PRELOAD_EVENT_TIMEOUT_MS = 15000;
        /// <summary>
        /// Default preload window, replaced by the build vector's MaxPreloadCount when present.
        /// Because it equals 100, it is also passed as the progress value that means complete, and
        /// it scales chunk counts into a 0–100 progress figure.
        /// </summary>
        private const int PRELOAD_COUNT = 100;

        /// <summary>
        /// Command code used on every GNP packet this class sends, and the only command
        /// OnGnpEventDataReceived accepts; the constants below travel as the first data byte.
        /// </summary>
        private const int GNP_FWU_CMD = 0x0F;

        private const int GNP_FWU_BC_OTA_START = 0x17;
        private const int GNP_FWU_BC_OTA_FLASH_ERASE_DONE = 0x18;
        private const int GNP_FWU_BC_OTA_WRITE_CRC = 0x19;
        private const int GNP_FWU_BC_OTA_WRITE_BLOCK = 0x1A;
        private const int GNP_FWU_BC_OTA_WRITE_BLOCK_PRELOAD = 0x1B;
        private const int GNP_FWU_BC_OTA_VERIFY_STATUS = 0x1C;
        private const int GNP_FWU_BC_OTA_DFU_FROM_SQIF = 0x1D;
        private const int GNP_FWU_BC_OTA_SOFTWARE_VERSION = 0x1E;
        private const int GNP_FWU_BC_OTA_SELECT_PARTITION = 0x2D;

        /// <summary>
        /// Inclusive limit: a reported level of 30 is refused and 31 passes.
        /// </summary>
        private const int MINIMUM_BATTERY_PERCENTAGE = 30;

        #endregion

        #region Private Variables

        /// <summary>
        /// Type of stateTransitionHandler, which Initialize points at EnterState so EnterStateAsync
        /// can invoke it on a pool thread.
        /// </summary>
        private delegate void StateTransitionDelegate(UpdateState newState);

        /// <summary>
        /// Once currentState reaches ERROR, EnterState ignores every further transition, so ERROR
        /// is terminal for an instance.
        /// </summary>
        private enum UpdateState
        {
            IDLE = 0,
            WAITING_FOR_FLASH_ERASE_COMPLETED = 1,
            WRITE_CRC_INFO_TO_DEVICE = 2,
            TRANSFERRING_DFU_FILE = 3,
            WAITING_FOR_VERIFY_STATUS = 4,
            WAITING_FOR_PRELOAD_EVENT = 5,
            VERIFICATION_FAILED = 6,
            PARTITION_UPDATED = 7,
            TRANSFER_COMPLETED = 8,
            HEADSET_DISCONNECTED = 9,
            DONGLE_DISCONNECTED = 10,
            ERROR = 11,
        }

        /// <summary>
        /// Serializes EnterState and the event handlers' check-then-transition steps. C# lock is
        /// reentrant, so EnterState can call itself synchronously while holding it.
        /// </summary>
        private readonly object stateTransitionHandlerLock;
        /// <summary>
        /// Keeps concurrent Cleanup calls from error paths, timers and Dispose from interleaving.
        /// </summary>
        private readonly object cleanupLock;

        private IDevice dongleDevice;

        /// <summary>
        /// Both values are captured from otaDevice in the constructor. The PID is matched against
        /// the image, and the address is the target of every GNP packet.
        /// </summary>
        private readonly int fwUpdateModePid;
        private readonly int otaTargetGnpAddress;
        private string firmwareFile;
        private DfuEngineWrapper.DfuApi dranebexDfuApi;

        private string unzipTempFolder;
        private FwBuildVectorReader.FirmwareBuildVector buildVector;

        private UpdateState currentState;

        private PreconditionStatusCode preconditionStatus;

        /// <summary>
        /// Partition ids already selected for transfer. An id is added when its file is chosen, not
        /// when verification succeeds, and PARTITION_UPDATED compares this count with
        /// numberOfPartitionsToUpdate.
        /// </summary>
        private List<int> completedPartitions;
        /// <summary>
        /// CRC of the current partition file, sent by WriteCrcInfoToDevice.
        /// </summary>
        private long crc;
        private int numberOfPartitionsToUpdate;
        /// <summary>
        /// chunksTotal and chunksDone span the whole update and drive progress percentages. The
        /// partition pair counts one file and drives packet numbering and the end-of-transfer test.
        /// </summary>
        private int chunksTotal;
        private int chunksDone;
        private int partitionChunksTotal;
        private int partitionChunksDone;
        /// <summary>
        /// Chunks sent per window before waiting for a WRITE_BLOCK_PRELOAD event; it is also
        /// written into the CRC packet.
        /// </summary>
        private int preloadCount;

        /// <summary>
        /// Language code read from the device; it stays 0 if the read failed, and the language
        /// checks treat 0 as unknown.
        /// </summary>
        private int currentLanguageCode;

        private Timer timerFlashErasedEventTimeout;
        private Timer timerTransferVerifiedEventTimeout;
        private Timer timerPreloadEventTimeout;
        /// <summary>
        /// Auto-reset, so each Set from the preload event releases exactly one WaitOne in the
        /// transfer state and then re-arms.
        /// </summary>
        private readonly AutoResetEvent preloadEventReceived;
        private DateTime startTime;
        private StateTransitionDelegate stateTransitionHandler;

        /// <summary>
        /// Bytes of the file being transferred, read once per partition and sliced by
        /// TransferNextFileChunk.
        /// </summary>
        private byte[] dfuFileData;
        private IOtaWorkQueue workQueue;
        private readonly IOtaDevice otaDevice;

        #endregion

        #region Public Properties

        /// <summary>
        /// Reading this rewrites a stored FirmwareIsAlreadyUpToDate into OK when
        /// SkipSubtargetUpdateIfUpToDate is false, so the downgrade persists in the field and later
        /// reads also see OK.
        /// </summary>
        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                if (preconditionStatus == PreconditionStatusCode.FirmwareIsAlreadyUpToDate && !SkipSubtargetUpdateIfUpToDate)
                {
                    preconditionStatus = PreconditionStatusCode.OK;
                }
                return preconditionStatus;
            }
        }

        public System.Version FirmwareFileVersion { get; private set; }

        /// <summary>
        /// Explicit interface member that converts the System.Version into the interface's
        /// FirmwareVersion type.
        /// </summary>
        FirmwareVersion IFirmwareUpdater.FirmwareFileVersion => FirmwareVersion.From(FirmwareFileVersion);

        public System.Version DeviceFirmwareVersion { get; private set; }

        public int LanguagePackRegion { get; set; }

        public int TunePackRegion { get; set; }

        public FwBuildVectorReader.FirmwareBuildVector BuildVectorInfo { get { return buildVector; } }

        private int languageCode;
        /// <summary>
        /// Setting this recomputes the status only from WrongLanguage, OK or
        /// FirmwareIsAlreadyUpToDate; other failure statuses set by Initialize stay as they are.
        /// </summary>
        public int LanguageCode
        {
            get
            {
                return languageCode;
            }
            set
            {
                languageCode = value;
                if (preconditionStatus == PreconditionStatusCode.WrongLanguage)
                {
                    // WrongLanguage is cleared only if some build-vector file carries the new
                    // code, with a missing LanguageId counting as 0.
                    if (buildVector != null && buildVector.FirmwareFiles.Any(x => x.LanguageId.GetValueOrDefault(0) == LanguageCode))
                    {
                        preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.FirmwareIsAlreadyUpToDate : PreconditionStatusCode.OK;
                    }
                }
                else if (preconditionStatus == PreconditionStatusCode.OK || preconditionStatus == PreconditionStatusCode.FirmwareIsAlreadyUpToDate)
                {
                    preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.FirmwareIsAlreadyUpToDate : PreconditionStatusCode.OK;
                }
            }
        }

        /// <summary>
        /// True only when both versions are known and equal, SkipSubtargetUpdateIfUpToDate is set,
        /// and the languages do not conflict. For example, device language 3 with desired 5 gives
        /// false; device 0 (unread) with desired 5 passes the language test.
        /// </summary>
        public bool IsFirmwareUpToDate
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null) return false;
                if (currentLanguageCode != 0 && LanguageCode != 0 && currentLanguageCode != LanguageCode) return false;
                return DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) == 0 && SkipSubtargetUpdateIfUpToDate;
            }
        }

        /// <summary>
        /// Detects the language-only case: versions equal, but both codes are known and differ.
        /// StartUpdate and StartUpdateOfNextPartition use it to send only language files.
        /// </summary>
        public bool IsFirmwareUpToDateButDesiredLanguageIsWrong
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null) return false;
                if (DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) != 0) return false;
                if (currentLanguageCode != 0 && LanguageCode != 0 && currentLanguageCode != LanguageCode) return true; 
                return false;
            }
        }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public bool IsCustomDriverRequired { get { return false; } }

        public bool IsAdminRightsRequiredForDriverInstallation { get { return false; } }

        public bool AllowNoDockedHeadset { get; set; }

        public bool HeadsetMustBeUndockedBeforeRecovery { get { return false; } }

        public int LibraryErrorCode => 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null dongle or file. It also throws if otaDevice has
        /// no firmware-update-mode PID, because Nullable.Value is read.
        /// </summary>
        internal DranebexOtaFirmwareUpdater(IDevice dongleDevice, string firmwareFile, IOtaDevice otaDevice)
        {
            this.dongleDevice = dongleDevice ?? throw new ArgumentNullException(nameof(dongleDevice));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.otaDevice = otaDevice;
            this.fwUpdateModePid = otaDevice.FirmwareUpdateModeProductId.Value;
            this.otaTargetGnpAddress = otaDevice.TargetGnpAddress;

            stateTransitionHandlerLock = new object();
            cleanupLock = new object();
            // Nothing is signalled yet; the first preload event from the device releases the first
            // wait.
            preloadEventReceived = new AutoResetEvent(false);
            workQueue = new OtaWorkQueue();
            workQueue.Start();

            // Subscribing before Initialize means any Cleanup that Initialize triggers also
            // removes these handlers.
            dongleDevice.DeviceRemoved += OnDongleDetached;
            dongleDevice.GnpEventDataReceived += OnGnpEventDataReceived;

            // All precondition work runs here, so PreconditionStatus is meaningful as soon as
            // construction returns.
            Initialize();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false and cleans up on any refused precondition, reporting the reason through
        /// ProgressChanged. On success it returns once the first partition's flash erase has
        /// started, and the rest of the update continues asynchronously through the device events.
        /// </summary>
        public bool StartUpdate()
        {
            // In the language-only case, the partition count is recomputed over language-content
            // files alone, regardless of their language id, so PARTITION_UPDATED stops after those
            // partitions.
            if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector != null && buildVector.FirmwareFiles.Any(file => 
                                               (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)
                                               && (file.LanguageId == LanguageCode)))
            {
                numberOfPartitionsToUpdate = buildVector.FirmwareFiles.Where(file => file.Partition.HasValue && 
                                                                 (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language))
                                                                 .Select(file => file.Partition.Value).Distinct().Count();
            }

            // Any earlier start or failure moves the state off IDLE, so an instance serves a
            // single attempt.
            if (currentState != UpdateState.IDLE)
            {
                preconditionStatus = PreconditionStatusCode.UnknownError;
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true, "New instance required to start firmware update again");
                Cleanup();
                return false;
            }

            if (buildVector != null)
            {
                // Check if language is valid
                if (buildVector.HasLanguageSpecificFirmwareFiles)
                {
                    // A missing LanguageId counts as 0, so a desired code of 0 matches files
                    // without a language.
                    bool languageFound = buildVector.FirmwareFiles.FirstOrDefault(file =>
                        ((file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.FirmwareApp) || (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)) &&
                        (file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.SenseiQFlash) &&
                        (file.LanguageId.GetValueOrDefault(0) == LanguageCode)) != null;
                    if (!languageFound)
                    {
                        preconditionStatus = PreconditionStatusCode.WrongLanguage;
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true, "Language not found in firmware file");
                        Cleanup();
                        return false;
                    }
                }
            }

            // Check battery level, unless Initialize failed and cleaned up (its status is reported
            // below)
            if (!otaDevice.IsSelfPowered && dongleDevice != null)
            {
                try
                {
                    // A short response or a read failure also lands in the catch, so either one is
                    // reported as a low battery.
                    byte[] resp = dongleDevice.SendGnpReadPacket(this.otaTargetGnpAddress, 18, new byte[] { 2 });
                    if (resp[2] <= MINIMUM_BATTERY_PERCENTAGE)
                        throw new Exception("Battery level too low.");
                }
                catch (Exception)
                {
                    preconditionStatus = PreconditionStatusCode.BatteryLevelTooLow;
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true, "Battery level is too low to perform over-the-air update");
                    Cleanup();
                    return false;
                }
            }

            // Uses the property rather than the field, so an up-to-date status is turned into OK
            // when SkipSubtargetUpdateIfUpToDate is false.
            if (PreconditionStatus != PreconditionStatusCode.OK)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true,
                    preconditionStatus == PreconditionStatusCode.FirmwareIsAlreadyUpToDate ? "Firmware is already up-to-date" : "Preconditions are not fulfilled");
                Cleanup();
                return false;
            }

            // The total size sets the progress denominator. With a plain DFU file of 1000 bytes,
            // chunksTotal = (1000 + 51) / 52 = 20, because 19 chunks cover 988 bytes and the 20th
            // carries the last 12.
            long bytesToWrite = 0;
            if (buildVector != null)
            {
                IEnumerable<FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo> files;

                // The file selection mirrors StartUpdateOfNextPartition, so the byte total covers
                // the same files that will be sent.
                if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector.FirmwareFiles.Any(file => 
                                               (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)
                                               && (file.LanguageId == LanguageCode)))
                {
                    files = buildVector.FirmwareFiles.Where(file => 
                        (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language) &&
                        (file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.SenseiQFlash) &&
                        (!buildVector.HasLanguageSpecificFirmwareFiles || (file.LanguageId.GetValueOrDefault(0) == LanguageCode)));
                }
                else
                {
                    files = buildVector.FirmwareFiles.Where(file =>
                        ((file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.FirmwareApp) || (file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)) &&
                        (file.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.SenseiQFlash) &&
                        (!buildVector.HasLanguageSpecificFirmwareFiles || (file.LanguageId.GetValueOrDefault(0) == LanguageCode)));
                }
                foreach (var file in files)
                {
                    bytesToWrite += new FileInfo(file.Filename).Length;
                }
            }
            else
            {
                dfuFileData = File.ReadAllBytes(firmwareFile);
                bytesToWrite = dfuFileData.Length;
            }

            chunksDone = 0;
            chunksTotal = ((int)bytesToWrite + TRANSFER_CHUNK_SIZE - 1) / TRANSFER_CHUNK_SIZE;

            // A fresh list per attempt, so the first call to StartUpdateOfNextPartition picks the
            // first eligible file.
            completedPartitions = new List<int>();

            startTime = DateTime.Now;
            System.Diagnostics.Trace.WriteLine($"OTA FW update started at {startTime.ToString("HH:mm:ss.fff")}");
            return StartUpdateOfNextPartition();
        }

        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// The transfer goes in 52-byte chunks over the air, so a large image takes long.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMinutes(30);

        #endregion

        #region Private Methods

        /// <summary>
        /// Only sets preconditionStatus and returns early on failure. Timers are created only after
        /// every check passes, and a failed Initialize leaves a non-OK status that StartUpdate
        /// refuses before any timer is used.
        /// </summary>
        private void Initialize()
        {
            stateTransitionHandler = new StateTransitionDelegate(EnterState);
            currentState = UpdateState.IDLE;
            preloadEventReceived.Reset();
            
            numberOfPartitionsToUpdate = 0;
            preloadCount = PRELOAD_COUNT;

            // Created before the early returns so that IsValidDfuFile can use it and Cleanup has
            // an instance to dispose.
            dranebexDfuApi = new DfuEngineWrapper.DfuApi();

            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareImageNotFound;
                Cleanup();
                return;
            }

            try
            {
                // Read firmware version  
                DeviceFirmwareVersion = dongleDevice.GetFirmwareVersion(otaTargetGnpAddress).Version;
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.DranebexCouldNotGetFwVersion;
                Cleanup();
                return;
            }

            // A failed language read is ignored, leaving currentLanguageCode at 0, which disables
            // the language-mismatch tests.
            try
            {
                // Read language code
                currentLanguageCode = dongleDevice.GetLanguageCode(otaTargetGnpAddress);
            }
            catch (Exception)
            {
            }

            // A .zip is handled as a build vector, and any other file as a raw DFU image.
            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // A folder of this instance's own, which Cleanup deletes.
                unzipTempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles-" + Guid.NewGuid().ToString("N"));
                
                try
                {
                    buildVector = FwBuildVectorReader.BuildVectorReader.Load(firmwareFile, unzipTempFolder);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("BuildVectorReader.Load exception: " + ex.Message);
                    preconditionStatus = PreconditionStatusCode.WrongFileFormat;
                    Cleanup();
                    return;
                }

                // The package must list the device's firmware-update-mode PID among its targets.
                if (!buildVector.TargetUsbProductIds.Contains(fwUpdateModePid))
                {
                    preconditionStatus = PreconditionStatusCode.ProductIdVerificationFailed;
                    Cleanup();
                    return;
                }

                if (buildVector.MaxPreloadCount.HasValue)
                {
                    preloadCount = buildVector.MaxPreloadCount.Value;
                }

                // Counts distinct partition ids; files without a partition add nothing. For
                // example, files on partitions 0, 0 and 1 give 2.
                numberOfPartitionsToUpdate = buildVector.FirmwareFiles.Where(file => file.Partition.HasValue).Select(file => file.Partition.Value).Distinct().Count();

                FirmwareFileVersion = buildVector.MainVersion;
            }
            else 
            {
                // Check if dfu file is valid
                if (!IsValidDfuFile())
                {
                    Cleanup();
                    return;
                }
            }

            // One-shot timers created with no due time. They are armed later with Change(timeout,
            // Infinite) and disarmed with Change(Infinite, Infinite).
            timerFlashErasedEventTimeout = new Timer(TimerFlashErasedEventTimeoutTick);
            timerTransferVerifiedEventTimeout = new Timer(TimerTransferVerifiedEventTimeoutTick);
            timerPreloadEventTimeout = new Timer(TimerPreloadEventTimeoutTick);

            preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.FirmwareIsAlreadyUpToDate : PreconditionStatusCode.OK;
        }

        private void EnterStateAsync(UpdateState newState)
        {
            // Runs the delegate on a thread-pool task, so the new state runs there after
            // the current handler releases the lock. This lets the TRANSFERRING_DFU_FILE state
            // re-enter itself once per preload window without deepening the stack.
            Task.Run(() => stateTransitionHandler(newState));
        }

        /// <summary>
        /// Sets currentState before dispatching, and handlers may overwrite it again (to ERROR or a
        /// waiting state). The TRANSFERRING_DFU_FILE case blocks on WaitOne while holding the lock,
        /// so event work that needs the lock waits. The preload handler does not take the lock and
        /// can still signal.
        /// </summary>
        private void EnterState(UpdateState newState)
        {
            lock (stateTransitionHandlerLock)
            {
                System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater - Entering state: " + newState.ToString());
                if (currentState == UpdateState.ERROR) return;
                currentState = newState;
                switch (newState)
                {
                    // Both disconnect cases report, force ERROR directly and clean up in place
                    // instead of dispatching a new state.
                    case UpdateState.DONGLE_DISCONNECTED:
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Dongle disconnected");
                        currentState = UpdateState.ERROR;
                        Cleanup();
                        break;
                    case UpdateState.HEADSET_DISCONNECTED:
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Device disconnected");
                        currentState = UpdateState.ERROR;
                        Cleanup();
                        break;
                    case UpdateState.WRITE_CRC_INFO_TO_DEVICE:
                        WriteCrcInfoToDevice();
                        break;
                    case UpdateState.TRANSFERRING_DFU_FILE:
                        try
                        {
                            // The first chunk of a partition is sent alone, and the device must
                            // answer with a preload event before the first full window goes out.
                            if (partitionChunksDone == 0)
                            {
                                TransferNextFileChunk();

                                currentState = UpdateState.WAITING_FOR_PRELOAD_EVENT;
                                System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater: Waiting for FWU_BC_OTA_WRITE_BLOCK_PRELOAD event. Chunks sent:" + partitionChunksDone);

                                if (!preloadEventReceived.WaitOne(PRELOAD_EVENT_TIMEOUT_MS))
                                {
                                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Firmware update timeout");
                                    EnterStateAsync(UpdateState.ERROR);
                                    return;
                                }
                            }

                            // Sends at most one window. With 250 chunks and a window of 100, the
                            // sequence is 1, wait, 100 (101 sent), wait, 100 (201), wait, 49
                            // (250), then verification.
                            int preloadSize = Math.Min(preloadCount, partitionChunksTotal - partitionChunksDone);
                            for (int i = 0; i < preloadSize; i++)
                            {
                                TransferNextFileChunk();
                            }

                            if (partitionChunksDone == partitionChunksTotal)
                            {
                                currentState = UpdateState.WAITING_FOR_VERIFY_STATUS;
                                // Armed only after the last chunk; the VERIFY_STATUS event disarms
                                // it, and TimerTransferVerifiedEventTimeoutTick fails the update
                                // if it fires first.
                                timerTransferVerifiedEventTimeout.Change(TRANSFER_VERIFIED_EVENT_TIMEOUT_MS, Timeout.Infinite);
                                ProgressChanged?.Invoke(PRELOAD_COUNT, FirmwareUpdateProgressStatus.VerifyingRemoteApp, false, "Verifying new firmware");
                            }
                            else
                            {
                                currentState = UpdateState.WAITING_FOR_PRELOAD_EVENT;
                                // Overall percentage, for example 101 of 250 chunks gives 10100 /
                                // 250 = 40 in integer division.
                                ProgressChanged?.Invoke((PRELOAD_COUNT * chunksDone) / chunksTotal, FirmwareUpdateProgressStatus.TransferringFile, false, "Transferring firmware");
                                System.Diagnostics.Trace.WriteLine($"DranebexOtaFirmwareUpdater: Waiting for FWU_BC_OTA_WRITE_BLOCK_PRELOAD event. Chunks sent: {partitionChunksDone} of {chunksTotal}");
                                // If FW update file is big, then wait for response form the device.
                                if (!preloadEventReceived.WaitOne(PRELOAD_EVENT_TIMEOUT_MS))
                                {
                                    System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater: FWU_BC_OTA_WRITE_BLOCK_PRELOAD event timeout");
                                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Firmware update timeout");
                                    EnterStateAsync(UpdateState.ERROR);
                                    return;
                                }
                                // The next window starts on a pool thread after this call releases
                                // the lock.
                                EnterStateAsync(UpdateState.TRANSFERRING_DFU_FILE);
                            }

                        }
                        catch (Exception ex1)
                        {
                            System.Diagnostics.Trace.WriteLine("FWU_BC_OTA_WRITE_BLOCK write exception: " + ex1.Message);
                            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Over-the-air update failed");
                            EnterStateAsync(UpdateState.ERROR);
                        }
                        break;
                    case UpdateState.VERIFICATION_FAILED:
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Firmware verification failed");
                        EnterStateAsync(UpdateState.ERROR);
                        break;
                    case UpdateState.PARTITION_UPDATED:
                        try
                        {
                            // Each version part is cast to a byte, so only its low 8 bits are
                            // sent; a build number of 300 goes out as 44.
                            dongleDevice.SendGnpWritePacket(
                                otaTargetGnpAddress, GNP_FWU_CMD,
                                new byte[] { GNP_FWU_BC_OTA_SOFTWARE_VERSION, (byte)FirmwareFileVersion.Major, (byte)FirmwareFileVersion.Minor, (byte)FirmwareFileVersion.Build });
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater exception: " + ex.Message);
                            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Over-the-air update failed");
                            EnterStateAsync(UpdateState.ERROR);
                            break;
                        }

                        // For example, with partitions {0, 1}: after the first verification the
                        // count is 1 < 2, so partition 1 starts; after the second it is 2 and the
                        // update completes. A plain DFU file has 0 partitions, so it completes
                        // after one verification.
                        if (completedPartitions.Count < numberOfPartitionsToUpdate)
                        {
                            System.Diagnostics.Trace.WriteLine($"DranebexOtaFirmwareUpdater: completed partitions = {completedPartitions.Count}, number of partitions = {numberOfPartitionsToUpdate}");
                            if (!StartUpdateOfNextPartition())
                            {
                                EnterStateAsync(UpdateState.ERROR);
                            }
                        }
                        else
                        {
                            // Called synchronously; the reentrant lock lets it run inside the
                            // current handler.
                            EnterState(UpdateState.TRANSFER_COMPLETED);
                        }
                        break;
                    case UpdateState.TRANSFER_COMPLETED:
                        try
                        {
                            System.Diagnostics.Trace.WriteLine("Sending GNP_FWU_BC_OTA_DFU_FROM_SQIF command to headset");
                            dongleDevice.SendGnpWritePacket(otaTargetGnpAddress, GNP_FWU_CMD, new byte[] { GNP_FWU_BC_OTA_DFU_FROM_SQIF });

                            ProgressChanged?.Invoke(PRELOAD_COUNT, FirmwareUpdateProgressStatus.TransferCompleted, true, "Update completed");

                            DateTime endTime = DateTime.Now;
                            System.Diagnostics.Trace.WriteLine($"OTA FW update completed at {endTime.ToString("HH:mm:ss.fff")}. Duration: {(endTime - startTime).ToString()}");

                            // Returns to IDLE, so a later dongle removal no longer triggers an
                            // error.
                            EnterState(UpdateState.IDLE);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater exception: " + ex.Message);
                            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Over-the-air update failed");
                            EnterStateAsync(UpdateState.ERROR);
                        }
                        break;
                    case UpdateState.ERROR:
                        System.Diagnostics.Trace.WriteLine("OTA FW update failed at " + DateTime.Now.ToShortTimeString());
                        Cleanup();
                        break;
                    case UpdateState.IDLE:
                    case UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED:
                    case UpdateState.WAITING_FOR_VERIFY_STATUS:
                    case UpdateState.WAITING_FOR_PRELOAD_EVENT:
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater.EnterState: Unknown state: " + newState);
                        break;
                }
            }
        }

        /// <summary>
        /// Fires only if FLASH_ERASE_DONE did not disarm it in time; it moves to ERROR without
        /// checking the current state.
        /// </summary>
        private void TimerFlashErasedEventTimeoutTick(object state)
        {
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FlashEraseTimeout, true, "Flash erase timeout");
            EnterState(UpdateState.ERROR);
        }

        private void TimerTransferVerifiedEventTimeoutTick(object state)
        {
            // The state check ignores a tick that fires after verification already moved the state
            // on.
            if (currentState == UpdateState.WAITING_FOR_VERIFY_STATUS)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Firmware verification timeout");
                EnterState(UpdateState.ERROR);
            }
        }

        private void TimerPreloadEventTimeoutTick(object state)
        {
            if (currentState == UpdateState.WAITING_FOR_PRELOAD_EVENT)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.VerificationFailed, true, "Firmware update timeout");
                EnterState(UpdateState.ERROR);
            }
        }

        /// <summary>
        /// Fills FirmwareFileVersion from the DFU comment and sets a failure status on every false
        /// return. For example, the comment "1 2.3.4 x" splits into ["1", "2.3.4", "x"] and yields
        /// version 2.3.4.
        /// </summary>
        private bool IsValidDfuFile()
        {
            // Check OTA firmware file
            string comment = "";
            int vendorId = 0;
            int productId = 0;
            int dfuFileFormatVersion = 0;

            if (!dranebexDfuApi.IsDFUFileValid(firmwareFile, ref comment, ref vendorId, ref productId, ref dfuFileFormatVersion))
            {
                preconditionStatus = PreconditionStatusCode.WrongFileFormat;
                return false;
            }

            System.Diagnostics.Trace.WriteLine($"DFU file vendor ID: 0x{vendorId:X04}, product ID: 0x{productId:X04}");
            System.Diagnostics.Trace.WriteLine("DFU file comment: " + comment);

            // The file's vendor id must equal this fixed value and its product id must equal the
            // firmware-update-mode PID.
            if (0x0B0E != vendorId || fwUpdateModePid != productId)
            {
                preconditionStatus = PreconditionStatusCode.ProductIdVerificationFailed;
                return false;
            }

            // Extract version info
            string[] dfuInfoItems = comment.Split(new char[] { ' ' });
            // The comment must start with "1 " and have at least two space-separated items, the
            // second holding the version.
            if (!comment.StartsWith("1 ") || dfuInfoItems.Length < 2)
            {
                preconditionStatus = PreconditionStatusCode.WrongFileFormat;
                return false;
            }
            try
            {
                // The Version constructor needs at least major.minor, so an item like "5" or "abc"
                // throws and maps to BadFileDataFormat.
                FirmwareFileVersion = new Version(dfuInfoItems[1]);
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.BadFileDataFormat;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores other commands and empty payloads, then queues the work on workQueue instead of
        /// running it on the event's thread. Events that arrive in a state not expecting them are
        /// dropped after their timer is disarmed.
        /// </summary>
        private void OnGnpEventDataReceived(object sender, GnpInputEventArgs args)
        {
            if (args.Command != GNP_FWU_CMD || args.Data == null || args.Data.Length == 0)
                return;

            Action workDelegate = () =>
            {            
                switch (args.Data[0])
                {
                    case GNP_FWU_BC_OTA_FLASH_ERASE_DONE:
                        System.Diagnostics.Trace.WriteLine("GNP_FWU_BC_OTA_FLASH_ERASE_DONE event received");
                        timerFlashErasedEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                        // Holding the lock across the check and EnterState keeps another
                        // transition from slipping in between; EnterState re-takes the same lock
                        // reentrantly.
                        lock (stateTransitionHandlerLock)
                        {
                            if (currentState == UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED)
                            {
                                EnterState(UpdateState.WRITE_CRC_INFO_TO_DEVICE);
                            }
                        }
                        break;
                    case GNP_FWU_BC_OTA_WRITE_BLOCK_PRELOAD:
                    {
                        timerPreloadEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                        System.Diagnostics.Trace.WriteLine("GNP_FWU_BC_OTA_WRITE_BLOCK_PRELOAD event received");
                        // No lock and no state check here, because the transfer state holds the
                        // lock while it waits on this signal.
                        preloadEventReceived.Set();
                        break;
                    }
                    case GNP_FWU_BC_OTA_VERIFY_STATUS:
                    {
                        timerTransferVerifiedEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                        System.Diagnostics.Trace.WriteLine("GNP_FWU_BC_OTA_VERIFY_STATUS event received - status = " + args.Data[1]);
                        lock (stateTransitionHandlerLock)
                        {
                            if (currentState == UpdateState.WAITING_FOR_VERIFY_STATUS)
                            {
                                // Status byte 0 means the partition verified; any other value
                                // fails the update.
                                if (args.Data[1] == 0)
                                {
                                    EnterState(UpdateState.PARTITION_UPDATED);
                                }
                                else
                                {
                                    EnterState(UpdateState.VERIFICATION_FAILED);
                                }
                            }
                        }
                        break;
                    }
                }
            };
            
            workQueue.AddWork(workDelegate);
        }

        /// <summary>
        /// Picks the first eligible file not yet in completedPartitions, records its partition,
        /// loads it and computes the CRC. It then sends SELECT_PARTITION (only for partitioned
        /// files) and OTA_START, arms the erase timer and waits in
        /// WAITING_FOR_FLASH_ERASE_COMPLETED. It returns false after cleanup if any step fails.
        /// </summary>
        private bool StartUpdateOfNextPartition()
        {
            FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo file;
            int partitionId = 0;

            if (buildVector == null)
            {
                // A plain DFU file becomes a single entry with no partition, so it is transferred
                // once.
                file = new FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo { Filename = firmwareFile };
            }
            else if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector.FirmwareFiles.Any(file1 =>                                                        
                                               (file1.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)
                                               && (file1.LanguageId == LanguageCode)))
            {
                System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater.StartUpdateOfNextPartition: Update language pack");
                file = buildVector.FirmwareFiles.FirstOrDefault(file1 =>                                                        
                           (file1.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)
                            && (file1.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.SenseiQFlash)  
                            && (file1.LanguageId.GetValueOrDefault(0) == LanguageCode)
                            && ((numberOfPartitionsToUpdate == 0) || !completedPartitions.Contains(file1.Partition.GetValueOrDefault(-1))));                                                              
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater.StartUpdateOfNextPartition: Update firmware");
                file = buildVector.FirmwareFiles.FirstOrDefault(file1 =>
                            ((file1.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.FirmwareApp) || (file1.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.Language)) &&
                             (file1.TargetId == FwBuildVectorReader.FirmwareBuildVector.TargetID.SenseiQFlash) &&
                             (!buildVector.HasLanguageSpecificFirmwareFiles || (file1.LanguageId.GetValueOrDefault(0) == LanguageCode)) &&
                             ((numberOfPartitionsToUpdate == 0) || !completedPartitions.Contains(file1.Partition.GetValueOrDefault(-1))));
            }

            if (file == null)
            {
                preconditionStatus = PreconditionStatusCode.WrongFileFormat;
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true, "Invalid firmware file");
                Cleanup();
                return false;
            }

            if (file.Partition.HasValue)
            {
                partitionId = file.Partition.Value;
                completedPartitions.Add(partitionId);
            }

            // firmwareFile is overwritten with the chosen part's path, so it no longer names the
            // package after the first partition.
            firmwareFile = file.Filename;
            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareImageNotFound;
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotMet, true, "Firmware file not found");
                Cleanup();
                return false;
            }

            dfuFileData = File.ReadAllBytes(firmwareFile);
            crc = ChecksumCalculator.CalculateCrc(dfuFileData);
            partitionChunksDone = 0;
            // Ceiling division. A 104-byte file gives (104 + 51) / 52 = 2 chunks, and a 105-byte
            // file gives 3.
            partitionChunksTotal = (dfuFileData.Length + TRANSFER_CHUNK_SIZE - 1) / TRANSFER_CHUNK_SIZE;

            System.Diagnostics.Trace.WriteLine($"DranebexOtaFirmwareUpdater.StartUpdateOfNextPartition: Filename: {firmwareFile}, size: {dfuFileData.Length}, partition: {(file.Partition.HasValue ? partitionId.ToString() : "N/A")}, chunks to transfer: {partitionChunksTotal}, file CRC: {crc:X}, preload count: {preloadCount}");

            // Select partition
            if (file.Partition.HasValue)
            {
                try
                {
                    dongleDevice.SendGnpWritePacket(otaTargetGnpAddress, GNP_FWU_CMD, new byte[] { GNP_FWU_BC_OTA_SELECT_PARTITION, (byte)partitionId });
                }
                catch (Exception)
                {
                    preconditionStatus = PreconditionStatusCode.UploadRefused;
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreparingToTransfer, true, "Unable to select partition");
                    Cleanup();
                    return false;
                }
            }

            // Start OTA file transfer and flash erase
            try
            {
                dongleDevice.SendGnpWritePacket(otaTargetGnpAddress, GNP_FWU_CMD, new byte[] {GNP_FWU_BC_OTA_START});
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.UploadRefused;
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreparingToTransfer, true, "Device is unable to start an update");
                Cleanup();
                return false;
            }

            // Erase progress reports the share of all chunks sent so far, which is 0 for the first
            // partition.
            ProgressChanged?.Invoke((PRELOAD_COUNT * chunksDone) / chunksTotal, FirmwareUpdateProgressStatus.ErasingFlash, false, "Erasing flash");
            timerFlashErasedEventTimeout.Change(FLASH_ERASED_EVENT_TIMEOUT_MS, Timeout.Infinite);
            // Synchronous entry only records the waiting state; the FLASH_ERASE_DONE event moves
            // it on.
            EnterState(UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED);
            return true;
        }

        /// <summary>
        /// Builds a 9-byte packet: the sub-command, then the CRC, chunk count and preload count,
        /// each least-significant byte first. For example, 20 chunks and a window of 100 give the
        /// bytes 0x14, 0x00, 0x64, 0x00. Only the low 32 bits of crc and the low 16 bits of the
        /// counts are sent.
        /// </summary>
        private void WriteCrcInfoToDevice()
        {
            // Write CRC into device
            var data = new byte[9]
            {
                GNP_FWU_BC_OTA_WRITE_CRC,
                (byte)crc, (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24),
                (byte)partitionChunksTotal, (byte)(partitionChunksTotal >> 8),
                (byte)preloadCount, (byte)(preloadCount >> 8)
            };
            try
            {
                dongleDevice.SendGnpWritePacket(otaTargetGnpAddress, GNP_FWU_CMD, data);
                // Asynchronous, because this runs inside EnterState and the transfer state may
                // block for a long time.
                EnterStateAsync(UpdateState.TRANSFERRING_DFU_FILE);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("FWU_BC_OTA_WRITE_CRC write exception: " + ex.Message);
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreparingToTransfer, true, "Over-the-air update start failed");
                EnterStateAsync(UpdateState.ERROR);
            }
        }

        /// <summary>
        /// The offset comes from partitionChunksDone, so chunks must be sent in order. For chunk 19
        /// of a 1000-byte file, it copies min(1000 − 988, 52) = 12 bytes into a 17-byte packet.
        /// </summary>
        private void TransferNextFileChunk()
        {
            int bytesToTransfer = Math.Min(dfuFileData.Length - (partitionChunksDone * TRANSFER_CHUNK_SIZE), TRANSFER_CHUNK_SIZE);

            var chunkData = new byte[bytesToTransfer + 5];
            chunkData[0] = GNP_FWU_BC_OTA_WRITE_BLOCK;
            // For chunk 300, this writes 44 here and 1 in the high byte.
            chunkData[1] = (byte)(partitionChunksDone % 256);  // chunk number, low byte
            chunkData[2] = (byte)(partitionChunksDone / 256);  // chunk number, high byte
            chunkData[3] = (byte)bytesToTransfer;              // chunk size
            chunkData[4] = 0;                   // reserved for future use
            Array.Copy(dfuFileData, partitionChunksDone * TRANSFER_CHUNK_SIZE, chunkData, 5, bytesToTransfer);

            // Chunks go out as event packets, and both counters advance only after the send
            // returns, so a throwing send leaves them unchanged.
            dongleDevice.SendGnpEventPacket(otaTargetGnpAddress, GNP_FWU_CMD, chunkData);

            partitionChunksDone++;
            chunksDone++;
        }

        private void OnDongleDetached(object sender, EventArgs eventArgs)
        {
            System.Diagnostics.Trace.WriteLine("DranebexOtaFirmwareUpdater: Dongle detached");
            // While IDLE there is no transfer to abort. Otherwise the transition is dispatched
            // asynchronously and waits for any handler holding the lock.
            if (currentState != UpdateState.IDLE)
            {
                EnterStateAsync(UpdateState.DONGLE_DISCONNECTED);
            }
        }

        /// <summary>
        /// Releases the work queue, timers, device subscriptions, DFU API and temp folder, and
        /// nulls the references. Errors are swallowed, so calls from error paths, timers and
        /// Dispose never throw. Nulling dongleDevice also makes StartUpdate skip its battery read
        /// after a failed Initialize.
        /// </summary>
        private void Cleanup()
        {
            lock (cleanupLock)
            {
                try
                {
                    workQueue.Stop();

                    if (timerFlashErasedEventTimeout != null)
                    {
                        timerFlashErasedEventTimeout.Dispose();
                        timerFlashErasedEventTimeout = null;
                    }

                    if (timerTransferVerifiedEventTimeout != null)
                    {
                        timerTransferVerifiedEventTimeout.Dispose();
                        timerTransferVerifiedEventTimeout = null;
                    }

                    if (timerPreloadEventTimeout != null)
                    {
                        timerPreloadEventTimeout.Dispose();
                        timerPreloadEventTimeout = null;
                    }

                    if (dongleDevice != null)
                    {
                        dongleDevice.DeviceRemoved -= OnDongleDetached;
                        dongleDevice.GnpEventDataReceived -= OnGnpEventDataReceived;
                        dongleDevice = null;
                    }

                    dfuFileData = null;

                    dranebexDfuApi.Dispose();
                    dranebexDfuApi = null;

                    firmwareFile = null;

                    if (unzipTempFolder != null)
                    {
                        if (Directory.Exists(unzipTempFolder))
                        {
                            try
                            {
                                // A failed folder delete is ignored so that unzipTempFolder is
                                // still reset below.
                                FileUtilities.DeleteFolder(unzipTempFolder);
                            }
                            catch {}
                        }
                        unzipTempFolder = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
