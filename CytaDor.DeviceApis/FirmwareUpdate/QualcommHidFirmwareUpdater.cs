/*
 * Drives a firmware update of a USB HID device through a chain of USB re-enumerations. The device
 * is told over a GN-protocol HID channel to accept a file and comes back as a mass storage drive.
 * The first firmware file of the build vector is copied to that drive, and the device is then told
 * the transfer is done. Completion is detected when the device re-attaches, normally with its
 * normal-mode product id. The constructor checks preconditions and opens the HID channel, and
 * StartUpdate starts a state machine driven by scanner add/remove events and a one-shot deadline
 * timer. Every outcome reaches callers through ProgressChanged, and an error tears down timers,
 * scanner subscriptions, HID handles and the temp folder.
 */
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.UsbHid;
using MassStorageFirmwareUpdate;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Sent as the second data byte of the DFU "update from file" command, so ACCEPT_FILE goes out
    /// as 0 and FILE_TRANSFER_DONE as 1.
    /// </summary>
    enum FwuStep { ACCEPT_FILE = 0, FILE_TRANSFER_DONE, START_UPGRADE }

    public class QualcommHidFirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        /// <summary>
        /// The DFU command, with the subcommand below as its first data byte; both are used only by
        /// GnpUpdateFromFileWrite.
        /// </summary>
        const int GNP_DFU_CMD = 0x07;
        const int GNP_DFU_FIRMWARE_UPDATE_FROM_FILE = 0x03;

        /// <summary>
        /// The identity read command and its subcommand, used by GnpIdentIdRead to fetch the serial
        /// number.
        /// </summary>
        const int GNP_IDENT_CMD = 0x02;
        const int GNP_IDENT_ID = 0x01;

        /// <summary>
        /// Millisecond deadlines that ChangeState arms for each waiting state. If one expires
        /// before the expected event, StateChangeDetectionTimerTick reports an error, except in the
        /// mass storage state, where the expiry is the cue to scan for the drive.
        /// </summary>
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_BEFORE_EJECT_TIMEOUT = 60000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_BEFORE_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT = 10000;
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT = 480000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT = 120000;

        /// <summary>
        /// Used both as the fake progress period and as the poll interval while a driver
        /// installation is in progress.
        /// </summary>
        const int FAKE_PROGRESS_POLL_TIMEOUT = 5000;

        readonly string firmwareFile;
        readonly int normalModePid;
        readonly int primaryGnpAddress;
        readonly bool isRecovery;
        readonly ILogger logger;
        readonly IUsbDeviceScannerFactory scannerFactory;

        /// <summary>
        /// Created in Initialize and set to null by Cleanup; it stays null if Initialize returns
        /// before reaching the scanner step.
        /// </summary>
        IUsbDeviceScanner deviceScanner;
        IMassStorageDevice massStorageDeviceToUpdate;
        string unzipTempFolder;
        string serialNumber;
        /// <summary>
        /// Product id the device has in update mode; it identifies re-attached devices and, in
        /// recovery, the device to open.
        /// </summary>
        int fwUpdateModePid;
        bool isFirmwareUpToDate;

        /// <summary>
        /// One-shot timer re-armed by ChangeState on each state change; created unarmed by the
        /// constructors.
        /// </summary>
        Timer stateChangeDetectionTimer;
        /// <summary>
        /// Periodic timer started only after the file copy completes.
        /// </summary>
        Timer fakeProgressTimer;
        /// <summary>
        /// Starts at the enum's default value until StartUpdate calls ChangeState.
        /// </summary>
        FwUpdateStates state;
        /// <summary>
        /// Starts at 20 so that fake progress continues from where the 0–20 copy range ends.
        /// </summary>
        int fakeProgressCounter;

        /// <summary>
        /// Replaced each time the device re-attaches, and released when the held device is removed.
        /// </summary>
        UsbHidDevice hidDevice;
        GnProtocolOverUsbHid gnpDevice;

        PreconditionStatusCode preconditionStatus;

        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                // Writes OK back into the field, so setting SkipSubtargetUpdateIfUpToDate to true
                // after this getter has run does not bring back the skipping status.
                if (preconditionStatus == PreconditionStatusCode.SKIPPING_USB_PID_PREVENTION_IF_UP_TO_DATE && SkipSubtargetUpdateIfUpToDate == false)
                {
                    preconditionStatus = PreconditionStatusCode.OK;
                }
                return preconditionStatus;
            }
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public Version FirmwareFileVersion { get; private set; }

        /// <summary>
        /// Explicit interface member that converts the System.Version into the interface's
        /// FirmwareVersion type.
        /// </summary>
        FirmwareVersion IFirmwareUpdater.FirmwareFileVersion => FirmwareVersion.From(FirmwareFileVersion);

        public Version DeviceFirmwareVersion { get; private set; }

        public int LanguageCode { get; set; }

        public int LanguagePackRegion { get; set; }

        public int TunePackRegion { get; set; }

        public FirmwareBuildVector BuildVectorInfo { get; set; }

        /// <summary>
        /// Compares the current property values on every read, unlike isFirmwareUpToDate, which
        /// Initialize computes only once.
        /// </summary>
        public bool IsFirmwareUpToDate => (DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) == 0) && SkipSubtargetUpdateIfUpToDate;

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public bool IsCustomDriverRequired => false;

        public bool IsAdminRightsRequiredForDriverInstallation => false;

        public bool AllowNoDockedHeadset { get; set; }

        public bool HeadsetMustBeUndockedBeforeRecovery => false;

        public int LibraryErrorCode => 0;

        /// <summary>
        /// Constructor for a device in normal mode. Most failures in Initialize are recorded in
        /// PreconditionStatus rather than thrown, so callers should check that status before
        /// StartUpdate.
        /// </summary>
        public QualcommHidFirmwareUpdater(IDevice device, string firmwareFile, ILogger logger, IUsbDeviceScannerFactory scannerFactory)
        {
            this.logger = logger;
            this.scannerFactory = scannerFactory;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            // Reading .Value here can throw, and the exception propagates to the caller.
            normalModePid = device.NormalModeProductId.Value;
            primaryGnpAddress = (int)device.PrimaryGnpAddress;
            stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);
            fakeProgressTimer = new Timer(FakeProgressTimerTick);
            fakeProgressCounter = 20;

            Initialize(device, null);
        }

        /// <summary>
        /// Constructor for a device already in update mode. No normal-mode id is known, so
        /// normalModePid stays 0, and the GNP address is fixed at 1.
        /// </summary>
        public QualcommHidFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile, ILogger logger, IUsbDeviceScannerFactory scannerFactory)
        {
            this.logger = logger;
            this.scannerFactory = scannerFactory;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            if (recoverableDevice == null)
                throw new ArgumentNullException(nameof(recoverableDevice));
            isRecovery = true;
            primaryGnpAddress = 1;
            stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);
            fakeProgressTimer = new Timer(FakeProgressTimerTick);
            fakeProgressCounter = 20;

            Initialize(null, recoverableDevice);
        }

        /// <summary>
        /// Checks run in a fixed order, and each failure sets a status and returns early, leaving
        /// later steps undone. For example, a missing file gives FIRMWARE_FILE_DOES_NOT_EXIST with
        /// no scanner, HID channel or event subscriptions.
        /// </summary>
        void Initialize(IDevice device, IRecoverableDevice recoverableDevice)
        {
            if (File.Exists(firmwareFile) == false)
            {
                preconditionStatus = PreconditionStatusCode.FIRMWARE_FILE_DOES_NOT_EXIST;
                return;
            }

            // Fixed folder name under the user temp path; Cleanup deletes it along with anything
            // the build vector load unpacked there.
            unzipTempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles");
            try
            {
                BuildVectorInfo = BuildVectorReader.Load(firmwareFile, unzipTempFolder);
            }
            catch (Exception e)
            {
                Trace.WriteLine("BuildVectorReader.Load exception: " + e.Message);
                preconditionStatus = PreconditionStatusCode.COULD_NOT_LOAD_BVC_FILE;
                return;
            }

            try
            {
                // Value throws when the product id is unavailable, and the catch maps that to
                // COULD_NOT_READ_DEVICE_INFORMATION.
                fwUpdateModePid = (isRecovery ? recoverableDevice.FirmwareUpdateModeProductId : device.FirmwareUpdateModeProductId).Value;
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.COULD_NOT_READ_DEVICE_INFORMATION;
                return;
            }

            if (BuildVectorInfo.IsUsbPidSupported(fwUpdateModePid) == false)
            {
                preconditionStatus = PreconditionStatusCode.DEVICE_NOT_SUPPORTED_BY_FIRMWARE_FILE;
                return;
            }

            FirmwareFileVersion = BuildVectorInfo.MainVersion;
            if (!isRecovery)
            {
                // Only normal-mode devices report a version, so in recovery DeviceFirmwareVersion
                // stays null and isFirmwareUpToDate stays false.
                DeviceFirmwareVersion = device.FirmwareVersion.Version;
                isFirmwareUpToDate = DeviceFirmwareVersion.CompareTo(FirmwareFileVersion) == 0;
            }

            // An up-to-date device gets the skipping status, which the PreconditionStatus getter
            // turns back into OK when skipping is disabled.
            preconditionStatus = (isFirmwareUpToDate == false) ? PreconditionStatusCode.OK : PreconditionStatusCode.SKIPPING_USB_PID_PREVENTION_IF_UP_TO_DATE;

            deviceScanner = scannerFactory.CreateScannerFor(VendorId.Fenlario);
            // Blocks until the scanner has started, so that AttachedUsbDevices is filled before
            // the search below.
            deviceScanner.StartAsync().Wait();

            foreach (UsbHidDeviceInfo deviceInfo in deviceScanner.AttachedUsbDevices.OfType<UsbHidDeviceInfo>())
            {
                // A normal-mode device is matched by the instance id of the device passed in. In
                // recovery, the first HID device with the update-mode product id is taken.
                if (isRecovery == false && deviceInfo.DeviceInstanceId.ToString().Equals(((FwuDevice)device).HidDevice.DeviceInstanceId))
                {
                    CreateGnpHidDevice(deviceInfo);
                    break;
                }
                else if (isRecovery && deviceInfo.ProductId.Value == fwUpdateModePid)
                {
                    CreateGnpHidDevice(deviceInfo);
                    break;
                }
            }

            if (hidDevice == null)
            {
                preconditionStatus = PreconditionStatusCode.UPDATEABLE_DEVICE_NO_LONGER_PRESENT;
                return;
            }

            try
            {
                // The serial number read here is later matched with Contains against re-attached
                // devices and is used to find the mass storage drive.
                serialNumber = GnpIdentIdRead(gnpDevice);
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.COULD_NOT_READ_DEVICE_INFORMATION;
                return;
            }

            // Subscribed last, so an Initialize that returned early never reacts to device
            // changes.
            deviceScanner.UsbHidDeviceAdded += DeviceScanner_FenlarioUsbHidDeviceAdded;
            deviceScanner.UsbHidDeviceRemoved += DeviceScanner_FenlarioUsbHidDeviceRemoved;
        }

        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// Every wait of the update in turn, then the device's return to normal mode.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMilliseconds(WAITING_FOR_HID_DEVICE_TO_DETACH_BEFORE_EJECT_TIMEOUT + WAITING_FOR_HID_DEVICE_TO_ATTACH_BEFORE_EJECT_TIMEOUT +
            WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT + WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_EJECT_TIMEOUT + WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT +
            WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT + WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT) + TimeSpan.FromMinutes(3);

        /// <summary>
        /// Returns true once the first step is under way; the rest of the update is reported only
        /// through ProgressChanged.
        /// </summary>
        public bool StartUpdate()
        {
            try
            {
                // An up-to-date normal-mode device with skipping enabled gets no command and no
                // state change, and false is returned.
                if ((isRecovery == false) && (IsFirmwareUpToDate == true && SkipSubtargetUpdateIfUpToDate == true))
                {
                    return false;
                }

                if (isRecovery)
                {
                    // A recovery device is already in update mode, so it skips the detach and
                    // re-attach before the eject and only waits 10 s before the drive scan.
                    ChangeState(FwUpdateStates.WaitingForMassStorageDevice, WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT);
                }
                else
                {
                    // The state and deadline are set before the command is sent, so a removal that
                    // arrives while the command is still in flight is already handled as the
                    // expected detach.
                    ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject, WAITING_FOR_HID_DEVICE_TO_DETACH_BEFORE_EJECT_TIMEOUT);
                    GnpUpdateFromFileWrite(gnpDevice, FwuStep.ACCEPT_FILE);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as a failed command write, is reported, and ReportError runs
                // Cleanup.
                ReportError("Could not switch device into mass storage mode", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Acts only in the three attach-waiting states. The work runs on a task, so the sleeps and
        /// polls below do not block the scanner's event callback.
        /// </summary>
        private void DeviceScanner_FenlarioUsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs args)
        {
            var deviceInfo = (UsbHidDeviceInfo)args.Device;
            if (state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject || state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject
                                                                               || state == FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate)
            {
                Task.Factory.StartNew(delegate
                {
                    try
                    {
                        Trace.WriteLine(string.Format("Fenlario USB HID device (PID = {0:X4}, SN = {1}, DeviceInstanceId = {2}) added in state {3}",
                                                      deviceInfo.ProductId, deviceInfo.SerialNumber, deviceInfo.DeviceInstanceId, state));

                        //Confirm state is consistent until 2 seconds later
                        Thread.Sleep(2000);

                        int i = 0;
                        int maxAttempts = 10;

                        // The loop body runs at most 10 times because of i++ < maxAttempts, so
                        // this waits for a driver installation for at most 10 × 5 s = 50 s before
                        // going on.
                        while (UsbUtilities.IsDriverInstallationInProgress() && i++ < maxAttempts)
                        {
                            Trace.WriteLine(string.Format("Driver installation in progress... In state {0}", state));
                            Thread.Sleep(FAKE_PROGRESS_POLL_TIMEOUT);
                        }

                        // The state is read again after the waits, so an attach is acted on only
                        // if the updater is still in the matching state.
                        if (state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject && deviceInfo.ProductId.Value == fwUpdateModePid &&
                                deviceInfo.SerialNumber.Value.Contains(serialNumber))
                        {
                            CreateGnpHidDevice(deviceInfo);
                            // Opens a fresh HID channel to the update-mode device before waiting
                            // for its drive to appear.
                            ChangeState(FwUpdateStates.WaitingForMassStorageDevice, WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT);
                        }
                        else if (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject && deviceInfo.ProductId.Value == fwUpdateModePid &&
                                     deviceInfo.SerialNumber.Value.Contains(serialNumber))
                        {
                            CreateGnpHidDevice(deviceInfo);
                            // After the eject, the long 480 s deadline covers the device's own
                            // programming until it detaches.
                            ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate, WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT);

                        }
                        else if (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate)
                        {
                            //This is how we detect that Myriad X firmware was updated (PID changes from DFU mode to normal mode)
                            if ((isRecovery || deviceInfo.ProductId.Value == normalModePid) && deviceInfo.SerialNumber.Value.Contains(serialNumber))
                            {
                                // Both timers are stopped before the 100% report, so no later fake
                                // progress tick follows it. Success does not call Cleanup; the
                                // owner's Dispose does that.
                                fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                Trace.WriteLine("Update complete.");
                                ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.SuccessfulCompletion, true, "Update complete");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Also catches exceptions thrown by CreateGnpHidDevice, and ReportError
                        // then tears everything down.
                        ReportError("Could not create FwUpdate device", e.Message);
                    }
                });
            }
        }

        private void DeviceScanner_FenlarioUsbHidDeviceRemoved(object sender, UsbHidDeviceEventArgs args)
        {
            var deviceInfo = args.Device;
            try
            {
                // Only removal of the device currently held is acted on. Other Fenlario devices
                // coming and going are ignored. The handle is released before the state changes
                // because the device is gone.
                if (hidDevice == null || hidDevice.DeviceInstanceId.Equals(deviceInfo.DeviceInstanceId.ToString()) == false)
                    return;
                ClearGnpHidDevice();

                Trace.WriteLine(string.Format("Fenlario USB HID device (PID = {0:X4}, SN = {1}, DeviceInstanceId = {2}) removed in state {3}",
                                              deviceInfo.ProductId, deviceInfo.SerialNumber, deviceInfo.DeviceInstanceId, state));

                // Maps each detach-waiting state to its attach-waiting state. A removal in any
                // other state only releases the handle.
                if (state == FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject)
                {
                    ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject, WAITING_FOR_HID_DEVICE_TO_ATTACH_BEFORE_EJECT_TIMEOUT);
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterEject)
                {
                    ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachAfterEject, WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT);
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate)
                {
                    ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate, WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT);
                }
            }
            catch (Exception e)
            {
                ReportError("Could not dispose FwUpdate device", e.Message);
            }
        }

        /// <summary>
        /// Unsubscribes first so the drive raises no further callbacks into this updater. It then
        /// reports 20% and moves to the next state before sending FILE_TRANSFER_DONE, for the same
        /// ordering reason as in StartUpdate.
        /// </summary>
        private void OnFileCopyComplete()
        {
            try
            {
                massStorageDeviceToUpdate.OnFileCopyProgressChanged -= OnFileCopyProgress;
                massStorageDeviceToUpdate.OnFileCopyComplete -= OnFileCopyComplete;
                const int progressPercent = 20; // Values 1-20 are used for mass storage copy.
                ProgressChanged?.Invoke(progressPercent, FirmwareUpdateProgressStatus.VersionDifferentStartingUpgrade, false, "Firmware file copy complete. Ejecting Fenlario USB mass storage device");

                ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterEject, WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_EJECT_TIMEOUT);
                GnpUpdateFromFileWrite(gnpDevice, FwuStep.FILE_TRANSFER_DONE);

                // First tick after 5 s and then every 5 s. Going from 20 to the cap of 100 takes
                // 80 ticks, about 400 s.
                fakeProgressTimer.Change(FAKE_PROGRESS_POLL_TIMEOUT, FAKE_PROGRESS_POLL_TIMEOUT);
            }
            catch (Exception e)
            {
                ReportError("Error while ejecting Fenlario USB mass storage device", e.Message);
            }
        }

        /// <summary>
        /// Maps copy percentages onto 0–20 with truncation: 50 gives 10, and 99.9 gives 19.98,
        /// reported as 19.
        /// </summary>
        private void OnFileCopyProgress(double percentage, ref bool cancel)
        {
            //Values 1-20 are used for file copy progress status
            double progressPercent = percentage / 5;
            ProgressChanged?.Invoke((int)progressPercent, FirmwareUpdateProgressStatus.VersionDifferentStartingUpgrade,
                                    false, "Copying firmware file to Fenlario USB mass storage device");
        }

        /// <summary>
        /// The timer is one-shot and is disabled again at once. In every state but the mass storage
        /// wait, a tick means the expected USB event did not arrive in time.
        /// </summary>
        void StateChangeDetectionTimerTick(object timerState)
        {
            try
            {
                Trace.WriteLine(string.Format("StateChangeDetectionTimerTick called in FwUpdateState = {0}", state));

                stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                switch (state)
                {
                    case FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject:
                        ReportError("Fenlario HID device did not detach from USB");
                        break;
                    case FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject:
                        ReportError("Fenlario HID device did not attach to USB");
                        break;
                    case FwUpdateStates.WaitingForMassStorageDevice:
                        Trace.WriteLine("Searching for Fenlario USB mass storage device with serial number " + serialNumber);
                        // Looks for the drive by the serial number read during Initialize; null
                        // means none was found.
                        massStorageDeviceToUpdate = UsbMassStorageDeviceScanner.Scan(serialNumber);
                        if (massStorageDeviceToUpdate == null)
                        {
                            ReportError("No Fenlario USB mass storage device detected");
                            return;
                        }
                        // Only the first firmware file of the build vector is copied, and its
                        // directory part is stripped for the name on the drive, so "dir/fw.bin" is
                        // written as "fw.bin".
                        var firstFile = BuildVectorInfo.FirmwareFiles.FirstOrDefault();
                        if (firstFile == null)
                        {
                            ReportError("Start copy failed because no firmware file exists");
                            return;
                        }
                        string targetFilename = Path.GetFileName(firstFile.Filename);
                        // Handlers are attached before CopyToDrive so no progress or completion
                        // callback is missed.
                        massStorageDeviceToUpdate.OnFileCopyProgressChanged += OnFileCopyProgress;
                        massStorageDeviceToUpdate.OnFileCopyComplete += OnFileCopyComplete;

                        Trace.WriteLine("Start copying firmware file to Fenlario USB mass storage device");
                        massStorageDeviceToUpdate.CopyToDrive(firstFile.Filename, targetFilename);

                        break;
                    case FwUpdateStates.WaitingForHidDeviceToDetachAfterEject:
                        ReportError("Fenlario HID device did not detach from USB");
                        break;
                    case FwUpdateStates.WaitingForHidDeviceToAttachAfterEject:
                        ReportError("Fenlario HID device did not attach to USB");
                        break;
                    case FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate:
                        ReportError("Fenlario HID device did not detach from USB");
                        break;
                    case FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate:
                        ReportError("Fenlario HID device did not attach to USB after firmware update");
                        break;
                }
            }
            catch (Exception e)
            {
                ReportError("Error during firmware update", e.Message);
            }
        }

        void FakeProgressTimerTick(object timerState)
        {
            try
            {
                // The counter stops at 100 but is still reported on every tick, always with the
                // completed flag false.
                if (fakeProgressCounter < 100)
                {
                    fakeProgressCounter++;
                }
                Trace.WriteLine($"Programming device in state {state}");
                ProgressChanged?.Invoke(fakeProgressCounter, FirmwareUpdateProgressStatus.VersionDifferentStartingUpgrade, false, "Programming device...");
            }
            catch (Exception e)
            {
                ReportError("Error during firmware update", e.Message);
            }
        }

        /// <summary>
        /// Re-arms the one-shot deadline only when the state actually changes. Calling it with the
        /// current state leaves the earlier deadline running.
        /// </summary>
        void ChangeState(FwUpdateStates newState, int nextStateChangeTimeOut)
        {
            if (newState != state)
            {
                Trace.WriteLine(string.Format("Changing state from {0} to {1}", state, newState));
                state = newState;

                stateChangeDetectionTimer.Change(nextStateChangeTimeOut, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Reports 0% with an error status and the completed flag true, then runs Cleanup, which
        /// stops both timers and detaches the scanner handlers.
        /// </summary>
        void ReportError(string errorMessage, string exceptionMessage = null)
        {
            string exceptionMessageToPrint = string.IsNullOrEmpty(exceptionMessage) ? string.Empty : $" {exceptionMessage}.";
            Trace.WriteLine($"{errorMessage} in FwUpdateState = {state}.{exceptionMessageToPrint}");
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, errorMessage);

            Cleanup();
        }

        /// <summary>
        /// Safe to call more than once, because each resource is nulled after release; Dispose and
        /// ReportError both call it. Errors while deleting the temp folder are ignored.
        /// </summary>
        void Cleanup()
        {
            if (stateChangeDetectionTimer != null)
            {
                stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                stateChangeDetectionTimer.Dispose();
                stateChangeDetectionTimer = null;
            }
            if (fakeProgressTimer != null)
            {
                fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                fakeProgressTimer.Dispose();
                fakeProgressTimer = null;
            }

            if (deviceScanner != null)
            {
                deviceScanner.UsbHidDeviceAdded -= DeviceScanner_FenlarioUsbHidDeviceAdded;
                deviceScanner.UsbHidDeviceRemoved -= DeviceScanner_FenlarioUsbHidDeviceRemoved;
                deviceScanner = null;
            }

            ClearGnpHidDevice();

            if (unzipTempFolder != null)
            {
                if (Directory.Exists(unzipTempFolder))
                {
                    try { FileUtilities.DeleteFolder(unzipTempFolder); }
                    catch { }
                }
                unzipTempFolder = null;
            }
        }

        /// <summary>
        /// Logs and rethrows, so the callers' catch blocks report the failure.
        /// </summary>
        private void CreateGnpHidDevice(UsbHidDeviceInfo deviceInfo)
        {
            try
            {
                hidDevice = new UsbHidDevice(logger, deviceInfo);
                gnpDevice = new GnProtocolOverUsbHid(logger, hidDevice);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to create HID device:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// The GNP channel is disposed before the HID device it is built on. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void ClearGnpHidDevice()
        {
            try
            {
                if (gnpDevice != null)
                {
                    gnpDevice.Dispose();
                    gnpDevice = null;
                }
                if (hidDevice != null)
                {
                    hidDevice.Dispose();
                    hidDevice = null;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to clear HID device:" + e.Message);
            }
        }

        /// <summary>
        /// Builds a command request with data [0x03, step] for the primary GNP address and blocks
        /// until the device answers. Failures are logged and rethrown.
        /// </summary>
        private void GnpUpdateFromFileWrite(GnProtocolOverUsbHid gnpHandler, FwuStep fwuStep)
        {
            try
            {
                var request = new GnpPacket
                {
                    Command = GNP_DFU_CMD,
                    DestinationAddress = (byte)primaryGnpAddress,
                    Type = GnpPacket.PacketType.COMMAND_REQUEST,
                    Data = new[] { (byte)GNP_DFU_FIRMWARE_UPDATE_FROM_FILE, (byte)fwuStep }
                };

                gnpHandler.SendGnProtocolPacketAndWaitForResponse(request);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to write GNP_DFU_FIRMWARE_UPDATE_FROM_FILE to device:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a read request with the single data byte 0x01 for the primary GNP address.
        /// Failures are logged and rethrown, and Initialize maps them to
        /// COULD_NOT_READ_DEVICE_INFORMATION.
        /// </summary>
        private string GnpIdentIdRead(GnProtocolOverUsbHid gnpHandler)
        {
            try
            {
                var request = new GnpPacket
                {
                    Command = GNP_IDENT_CMD,
                    DestinationAddress = (byte)primaryGnpAddress,
                    Type = GnpPacket.PacketType.READ_REQUEST,
                    Data = new[] { (byte)GNP_IDENT_ID }
                };

                var response = gnpHandler.SendGnProtocolPacketAndWaitForResponse(request);

                // The identity string follows the echoed subcommand at Data[0], as in every other
                // IDENT ID read; trailing zero padding is dropped.
                return Encoding.ASCII.GetString(response.Data, 1, response.Data.Length - 1).TrimEnd('\0');
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to read GNP_IDENT_ID from device:" + e.Message);
                throw;
            }
        }
    }
}
