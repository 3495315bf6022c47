/*
 * Drives a firmware update over USB in stages. After a command packet is sent, a USB mass storage
 * drive with the device's serial number is searched for, and the first firmware file from the
 * build vector is copied to it. A second packet follows, and the device is polled until it reports
 * completion. The constructor's checks set a precondition status, and StartUpdate arms a one-shot
 * detection timer whose callback finds the drive and starts the copy. Scanner callbacks advance a
 * shared state field as the normal-mode HID device detaches and reattaches, and a periodic timer
 * started after the copy reports progress, enforces a time limit and ends the update through
 * ProgressChanged.
 */
using FirmwareUpdateApi;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CydaZo
{
    /// <summary>
    /// The scanner callbacks step through the four HID states in declared order, and only the last
    /// state makes the progress timer poll the device for completion.
    /// </summary>
    enum FwUpdateStates
    {
        WaitingForHidDeviceToDetachBeforeEject,
        WaitingForHidDeviceToAttachBeforeEject,
        WaitingForHidDeviceToDetachAfterEject,
        WaitingForHidDeviceToAttachAfterEject,
        WaitingForMyriadXUpdateToComplete,
    }

    internal class NewportFirmwareUpdate : IFirmwareUpdater, IDisposable
    {
        const int GNP_DFU_CMD = 7;
        const int GNP_DFU_FIRMWARE_UPDATE_FROM_FILE = 3;

        const int GNP_VIDEO_CMD = 38;
        const int GNP_VIDEO_BOOTSTATE = 2;

        /// <summary>
        /// Used twice: as the delay before the first drive scan and as the pause after each failed
        /// scan.
        /// </summary>
        const int MASS_STORAGE_DEVICE_DETECTION_TIMEOUT = 5000;
        /// <summary>
        /// Both the period of the progress timer and the unit in which the overall timeout is
        /// counted.
        /// </summary>
        const int FAKE_PROGRESS_POLL_TIMEOUT = 4000;
        /// <summary>
        /// Overall limit in milliseconds for the phase after the copy. With 4000 ms ticks it is
        /// passed on tick 226, since 226 * 4000 = 904000 &gt; 900000.
        /// </summary>
        const int FWU_TIMEOUT = 900000;

        /// <summary>
        /// Replaced by a newly created device on each reattach, so later packets and product-id
        /// comparisons use the new instance.
        /// </summary>
        private IDevice device;
        private MassStorageFirmwareUpdate.IMassStorageDevice massStorageDeviceToUpdate;
        private string firmwareFile, serialNumber;
        private int fwUpdateModePid;
        private bool isFirmwareUpToDate;
        private System.Threading.Timer massStorageDeviceDetectionTimer;
        private System.Threading.Timer fakeProgressTimer;
        private FwUpdateStates state;
        /// <summary>
        /// Both start at zero. timeoutCounter only ever increases, while fakeProgressCounter goes
        /// back to zero after reaching 100.
        /// </summary>
        private int fakeProgressCounter, timeoutCounter;
        private string deviceInfoXmlFilename;

        /// <summary>
        /// Only firmwareFile and device are required, because a null or empty serialNumber is read
        /// from the device in StartUpdate. The single-argument Timer constructor creates both
        /// timers disarmed, and the precondition checks run at once.
        /// </summary>
        public NewportFirmwareUpdate(IDevice device, string firmwareFile, string serialNumber, string deviceInfoXmlFilename)
        {
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException("firmwareFile");
            this.device = device ?? throw new ArgumentNullException("device");
            this.serialNumber = serialNumber;
            this.deviceInfoXmlFilename = deviceInfoXmlFilename;

            massStorageDeviceDetectionTimer = new System.Threading.Timer(new TimerCallback(MassStorageDeviceDetectionTimerTick));
            fakeProgressTimer = new System.Threading.Timer(new TimerCallback(FakeProgressTimerTick));

            Initialize();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, recording it in
        /// preconditionStatus. On any early return FirmwareFileVersion and DeviceFirmwareVersion
        /// stay unset, and the versions are compared only when every earlier check passes.
        /// </summary>
        private void Initialize()
        {
            if (!File.Exists(firmwareFile))
            {
                this.preconditionStatus = PreconditionStatusCode.PreconditionFileDoesNotExist;
                return;
            }

            string tempDir = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles");

            try
            {
                this.BuildVectorInfo = FwBuildVectorReader.BuildVectorReader.Load(firmwareFile, tempDir);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BuildVectorReader.Load exception: " + ex.Message);
                this.preconditionStatus = PreconditionStatusCode.PreconditionInvalidFirmwareFigurationFile;
                return;
            }

            try
            {
                // The update-mode product id must be readable and also listed as supported by the
                // build vector; failing either ends the checks.
                this.fwUpdateModePid = this.device.FirmwareUpdateModeProductId;
            }
            catch (Exception)
            {
                this.preconditionStatus = PreconditionStatusCode.PreconditionCouldNotReadfwUpdateModePid;
                return;
            }

            if (!this.BuildVectorInfo.IsUsbPidSupported(this.fwUpdateModePid))
            {
                this.preconditionStatus = PreconditionStatusCode.PreconditionUnsupportedPid;
                return;
            }

            this.FirmwareFileVersion = this.BuildVectorInfo.MainVersion;
            this.DeviceFirmwareVersion = this.device.FirmwareVersion;

            // Only exact equality counts, so a device newer than the file is not up to date:
            // device 2.1 against file 2.0 gives AllOk.
            this.isFirmwareUpToDate = this.DeviceFirmwareVersion.CompareTo(this.FirmwareFileVersion) == 0;

            this.preconditionStatus = this.isFirmwareUpToDate ? PreconditionStatusCode.PreconditionFirmwareIsUpToDate : PreconditionStatusCode.PreconditionAllOk;

            return;
        }

        #region IFirmwareUpdater implementation
        private PreconditionStatusCode preconditionStatus;
        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                // Reading this property can change the stored status. An up-to-date result becomes
                // AllOk when SkipSubtargetUpdateIfUpToDate is false, and because the field itself
                // is overwritten, it stays AllOk even if the flag is set to true afterwards.
                if (this.preconditionStatus == PreconditionStatusCode.PreconditionFirmwareIsUpToDate &&
                    !this.SkipSubtargetUpdateIfUpToDate)
                {
                    this.preconditionStatus = PreconditionStatusCode.PreconditionAllOk;
                }

                return this.preconditionStatus;
            }
        }

        public Version FirmwareFileVersion { get; private set; }
        public Version DeviceFirmwareVersion { get; private set; }
        public int LanguageCode { get; set; }
        public int LanguagePackRegion { get; set; }
        public int TunePackRegion { get; set; }

        public FwBuildVectorReader.FirmwareBuildVector BuildVectorInfo { get; set; }

        public bool IsFirmwareUpToDate
        {
            // True only when the versions are equal and skipping is enabled. This is the check
            // StartUpdate uses to decline an update.
            get { return this.DeviceFirmwareVersion.CompareTo(this.FirmwareFileVersion) == 0 && this.SkipSubtargetUpdateIfUpToDate; }
        }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public event FirmwareUpdateProgressHandler ProgressChanged;

        public bool CreateLogFile { get; set; }

        /// <summary>
        /// Fixed answers: no custom driver or admin rights are needed, no undocking is required,
        /// and the library error code is always 0.
        /// </summary>
        public bool IsCustomDriverRequired { get { return false; } }
        public bool IsAdminRightsRequiredForDriverInstallation { get { return false; } }
        public bool AllowNoDockedHeadset { get; set; }

        public bool HeadsetMustBeUndockedBeforeRecovery { get { return false; } }
        public int LibraryErrorCode { get { return 0; } }
        #endregion

        #region UsbDeviceScanner event handlers
        /// <summary>
        /// Reacts only to removals whose product id matches the current device's normal-mode id,
        /// and only in the two detach states. Each match moves to the attach state that follows it,
        /// and every other removal is ignored.
        /// </summary>
        public void DeviceScanner_FenlarioUsbHidDeviceRemoved(UsbDeviceInfo.UsbHidDeviceInfo deviceInfo)
        {
            if (this.state == FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject &&
                deviceInfo.ProductId == this.device.NormalModeProductId)
            {
                Trace.WriteLine(String.Format("Fenlario USB HID device removed in state {0}", this.state));
                this.state = FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject;
            }
            else if (this.state == FwUpdateStates.WaitingForHidDeviceToDetachAfterEject &&
            deviceInfo.ProductId == this.device.NormalModeProductId)
            {
                Trace.WriteLine(String.Format("Fenlario USB HID device removed in state {0}", this.state));
                this.state = FwUpdateStates.WaitingForHidDeviceToAttachAfterEject;
            }
        }

        public void DeviceScanner_FenlarioUsbHidDeviceAdded(UsbDeviceInfo.UsbHidDeviceInfo deviceInfo)
        {
            // Reacts only in the two attach states and only to the normal-mode product id. The
            // work runs on a separate task so the scanner callback returns at once. The state is
            // tested again inside the task because it is advanced only after the 2 second wait and
            // the device creation.
            if ((this.state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject ||
            this.state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject) &&
                deviceInfo.ProductId == this.device.NormalModeProductId)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Trace.WriteLine(String.Format("Fenlario USB HID device added in state {0}", this.state));
                        Thread.Sleep(2000);
                        // The device is created before the state changes, so if creation throws
                        // the state stays as it is and the next matching attach event retries.
                        this.device = FwuDeviceFactory.CreateFwuDevice(deviceInfo, this.deviceInfoXmlFilename);
                        if (this.state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject)
                        {
                            this.state = FwUpdateStates.WaitingForHidDeviceToDetachAfterEject;
                        }
                        else if (this.state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject)
                        {
                            this.state = FwUpdateStates.WaitingForMyriadXUpdateToComplete;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(String.Format("Could not create FwUpdate device in {0}. {1}", this.state, ex.Message));
                        // Keep on waiting for a reattach
                    }
                });
            }
        }
        #endregion

        #region IDisbposable implementation
        /// <summary>
        /// Stops each timer before disposing it.
        /// </summary>
        public void Dispose()
        {
            this.massStorageDeviceDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.massStorageDeviceDetectionTimer.Dispose();

            this.fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.fakeProgressTimer.Dispose();
        }
        #endregion

        #region Public methods
        public bool StartUpdate()
        {
            try
            {
                if (this.IsFirmwareUpToDate && this.SkipSubtargetUpdateIfUpToDate)
                {
                    return false;
                }

                // The serial number is what the drive search matches on, so when none was given it
                // is read from the device here.
                if (string.IsNullOrEmpty(this.serialNumber))
                {
                    this.serialNumber = this.device.GetSerialNumber(this.device.PrimaryGnpAddress);
                }

                // The state is set before the packet is sent, so a removal event that arrives
                // right after the packet is already matched by the removal handler.
                this.state = FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject;
                this.device.SendGnpWritePacket(this.device.PrimaryGnpAddress, GNP_DFU_CMD, new byte[] { GNP_DFU_FIRMWARE_UPDATE_FROM_FILE, 0x00 });
                // The timer is one-shot: it fires once after 5000 ms, and the tick itself scans
                // repeatedly. A true result only means the process has started, since the outcome
                // arrives through ProgressChanged; any exception here returns false without
                // raising an event.
                this.massStorageDeviceDetectionTimer.Change(MASS_STORAGE_DEVICE_DETECTION_TIMEOUT, Timeout.Infinite);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not switch device into mass storage mode. " + ex.Message);
                return false;
            }
        }
        #endregion

        #region Private methods
        private void OnFileCopyComplete()
        {
            try
            {
                // The handlers are detached first so that no further progress or completion
                // callbacks from this drive reach the object.
                this.massStorageDeviceToUpdate.OnFileCopyProgressChanged -= OnFileCopyProgress;
                this.massStorageDeviceToUpdate.OnFileCopyComplete -= OnFileCopyComplete;

                this.ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.ResetDeviceMode, false, "Firmware file copy complete. Ejecting Fenlario USB mass storage device");
                // The state and the periodic timer are set before the second packet is sent. This
                // way the detach that follows is matched, and the overall timeout is already
                // counting, with the first tick 4 s later.
                this.state = FwUpdateStates.WaitingForHidDeviceToDetachAfterEject;
                this.fakeProgressTimer.Change(FAKE_PROGRESS_POLL_TIMEOUT, FAKE_PROGRESS_POLL_TIMEOUT);
                this.device.SendGnpWritePacket(this.device.PrimaryGnpAddress, GNP_DFU_CMD, new byte[] { GNP_DFU_FIRMWARE_UPDATE_FROM_FILE, 0x01 });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while ejecting Fenlario USB mass storage device. " + ex.Message);
                // On failure the progress timer is stopped and an error at 0% is reported, while
                // the state is left unchanged.
                this.fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Error while ejecting Fenlario USB mass storage device");
            }
        }

        private void OnFileCopyProgress(double percentage, ref bool cancel)
        {
            // The percentage is truncated, so 99.7 becomes 99. cancel is never set here, so the
            // copy is never cancelled from this side.
            this.ProgressChanged?.Invoke((int)percentage, FirmwareUpdateProgressStatus.ResetDeviceMode, false, "Copying firmware file to Fenlario mass storage device");
        }

        private void MassStorageDeviceDetectionTimerTick(object state)
        {
            try
            {
                // Disarms the timer, so the search below runs once on this timer thread.
                this.massStorageDeviceDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                int tryCounter = 10;

                Trace.WriteLine("Searching for Fenlario USB mass storage device with serial number " + this.serialNumber);
                // The test tryCounter-- > 0 runs the body 10 times, for the values 10 down to 1. A
                // pause follows every miss, including the tenth, so a drive that never appears is
                // reported after about 5 s + 10 × 5 s = 55 s plus scan time.
                while (tryCounter-- > 0)
                {
                    this.massStorageDeviceToUpdate = MassStorageFirmwareUpdate.UsbMassStorageDeviceScanner.Scan(this.serialNumber);
                    if (this.massStorageDeviceToUpdate != null)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(MASS_STORAGE_DEVICE_DETECTION_TIMEOUT);
                }

                if (this.massStorageDeviceToUpdate == null)
                {
                    Trace.WriteLine("No Fenlario USB mass storage device detected");
                    this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Fenlario USB mass storage device detection timeout");
                    return;
                }

                // Only the first file in the build vector is copied. When there is none, the
                // update ends with an error.
                FwBuildVectorReader.FirmwareBuildVector.FirmwareFileInfo fileToCopy = this.BuildVectorInfo.FirmwareFiles.FirstOrDefault();
                if (fileToCopy == null)
                {
                    Trace.WriteLine("Start copy failed because no file exists");
                    this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Start copy failed because no file exists");
                    return;
                }

                // The bare file name becomes the destination name on the drive, and the full path
                // remains the source.
                string filename = Path.GetFileName(fileToCopy.Filename);

                this.massStorageDeviceToUpdate.OnFileCopyProgressChanged += OnFileCopyProgress;
                this.massStorageDeviceToUpdate.OnFileCopyComplete += OnFileCopyComplete;
                Trace.WriteLine("Start copying firmware to Fenlario USB mass storage device");
                // Copy progress and completion are reported through the two handlers attached
                // above.
                this.massStorageDeviceToUpdate.CopyToDrive(fileToCopy.Filename, filename);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while copying firmware file to USB mass storage device. " + ex.Message + ".");
                this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Error while copying firmware file to USB mass storage device");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 4 seconds from the end of the file copy, and counts
        /// towards the timeout in every state. In the earlier states it only moves the fake
        /// progress, and once the device reports the final state it also polls for completion.
        /// </summary>
        private void FakeProgressTimerTick(object o)
        {
            try
            {
                // Counted before the state check, so time spent waiting for detach and reattach
                // counts against the same limit as the final polling.
                this.timeoutCounter++;

                // If we are waiting for long, trigger an error
                if (this.timeoutCounter * FAKE_PROGRESS_POLL_TIMEOUT > FWU_TIMEOUT)
                {
                    Trace.WriteLine(String.Format("Firmware update timeout in state {0}.", this.state));
                    this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Timeout while programming device");
                    this.fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }

                if (this.state == FwUpdateStates.WaitingForMyriadXUpdateToComplete)
                {
                    // Check if update is complete
                    byte status = this.device.SendGnpReadPacket(this.device.PrimaryGnpAddress, GNP_VIDEO_CMD, new byte[] { GNP_VIDEO_BOOTSTATE })[1];        
                    Trace.WriteLine(String.Format("Current BOOTSTATE = {0:X2}", status));

                    if (status == 0xF0)
                    {
                        // The timer is stopped first, and then this pool thread waits 10 s before
                        // reporting completion at 100%.
                        this.fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        System.Threading.Thread.Sleep(10000);

                        Trace.WriteLine("Update complete.");
                        this.ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Complete, true, "Update complete");
                        return;
                    }
                }

                // The reported value climbs by 1 per tick from 1 to 100, then starts again at 1,
                // because the counter is reset after 100 is reported. It reflects elapsed ticks,
                // not device work.
                this.fakeProgressCounter++;

                Trace.WriteLine(String.Format("Finalizing update in state {0}", this.state));
                this.ProgressChanged?.Invoke(this.fakeProgressCounter, FirmwareUpdateProgressStatus.ResetDeviceMode, false, "Finalizing update...");
                if (this.fakeProgressCounter >= 100)
                {
                    this.fakeProgressCounter = 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a read that throws, stops the timer and ends the update
                // with an error, and no retry follows.
                Trace.WriteLine(String.Format("Error in state {0}. {1}.", this.state, ex.Message));
                this.fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, "Error while programming device");
            }
        }
        #endregion
    }
}
