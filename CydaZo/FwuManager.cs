/*
 * Runs one firmware update for one device and blocks the caller until the run reaches a final
 * outcome. PerformUpgrade checks the inputs, picks an updater, checks preconditions and downgrade
 * rules, and starts the update. It then waits on an AutoResetEvent, bounded by the updater's
 * maximum timeout. Updater progress callbacks, serial-number modifier callbacks and timer ticks
 * are all queued on one work queue and run under the same lock as the setup code, so none of them
 * sees half-prepared state. Depending on the device, the run ends after the update itself, after a
 * Dranebex serial-number rewrite, or once the device reappears in normal mode; the handler that
 * ends it stores globalExitCode and sets the event.
 */
using System;
using System.Linq;
using System.Threading;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;
using CydaZo.Configuration;
using CydaZo.Devices;
using CydaZo.Helpers;
using CydaZo.FirmwareUpdate;
using CydaZo.GnProtocolCommands;
using Microsoft.Extensions.Logging;

namespace CydaZo
{
#pragma warning disable CS3009

    /// <summary>
    /// Manages firmware update process.
    /// </summary>
    public class FwuManager : IFirmwareUpdaterProcess, IDisposable
    {
        /// <summary>
        /// Held by the setup in PerformUpgrade, by every queued handler and by Dispose, so these
        /// never touch the shared fields at the same time.
        /// </summary>
        private readonly object lockObject = new();
        private readonly ILogger logger;
        private readonly FwuConfiguration fwuConfiguration;
        private readonly IDeviceFactory deviceFactory;
        private readonly IUsbDeviceInfoService deviceInfoService;
        /// <summary>
        /// Moves callback and timer work onto the queue, away from the threads that raise it; it is
        /// created in the constructor but started only in PerformUpgrade.
        /// </summary>
        private readonly IWorkQueue eventQueue;
        private readonly IEnvironmentInfo environmentInfo;
        private readonly IProgressMonitor progressMonitor;
        private readonly IDriverService driverService;
        private readonly IFirmwareUpdaterFactoryWrapper firmwareUpdaterFactory;
        /// <summary>
        /// The result returned by PerformUpgrade; it is written only by the queued handlers before
        /// they signal fwuCompletedEvent.
        /// </summary>
        private ExitCode globalExitCode;
        /// <summary>
        /// Replaced on each PerformUpgrade call and set exactly when the run reaches a final
        /// outcome; it is an auto-reset event, so one Set releases one waiter.
        /// </summary>
        private AutoResetEvent fwuCompletedEvent;
        private readonly IBuildVectorValidator buildVectorValidator;
        private readonly IFirmwareConstraintsService constraintsService;
        private IFirmwareUpdater fwUpdater;
        /// <summary>
        /// Counts the normal-mode scans that did not find the tracked device; it is reset when
        /// tracking starts and is checked in OnReturnToNormalModeTimerTick.
        /// </summary>
        private int trackDeviceAttachedRetries;
        /// <summary>
        /// True only while the manager is waiting for the updated device to reappear with
        /// trackedDeviceSerialNumber; a failed update or a successful match clears it.
        /// </summary>
        private bool trackDeviceAttached;
        /// <summary>
        /// A one-shot timer that is re-armed by hand after each scan instead of firing
        /// periodically.
        /// </summary>
        private Timer returnToNormalModeTimer;
        private DranebexSerialNumberModifier snModifier = null;
        /// <summary>
        /// Read from the device before the update starts; it stays null when reading is skipped or
        /// fails, and a null value turns off tracking after the update.
        /// </summary>
        private SerialNumber trackedDeviceSerialNumber;

        /// <summary>
        /// Check if the serial number in the device must be changed Conditions are:
        /// 1. Is DRANEBEX device (protocol is DRANEBEX)
        /// 2. Is a USB updatable device
        /// 3. Not a SkipSerialNumberUpdate operation
        /// </summary>
        private bool ChangeSerialNumber => !this.fwuConfiguration.SkipSerialNumberUpdate &&
            this.TargetDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Dranebex &&
            this.TargetDevice is UsbUpdatableDevice;

        /// <summary>
        /// Gets or sets the target device to be updated.
        /// </summary>
        private IUpdateableDevice TargetDevice { get; set; }

        /// <summary>
        /// Only stores the dependencies; no device work happens until PerformUpgrade.
        /// </summary>
        public FwuManager(ILogger logger, FwuConfiguration fwuConfiguration,
            IDeviceFactory deviceFactory, IUsbDeviceInfoService deviceInfoService, IBuildVectorValidator buildVectorValidator,
            IFirmwareConstraintsService constraintsService, IEnvironmentInfo environmentInfo,
            IProgressMonitor progressMonitor, IDriverService driverService, IFirmwareUpdaterFactoryWrapper firmwareUpdaterFactory)
        {
            this.logger = logger;
            this.fwuConfiguration = fwuConfiguration;
            this.deviceFactory = deviceFactory;
            this.deviceInfoService = deviceInfoService;
            this.buildVectorValidator = buildVectorValidator;
            this.constraintsService = constraintsService;
            this.environmentInfo = environmentInfo;
            this.progressMonitor = progressMonitor;
            this.driverService = driverService;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
            eventQueue = new WorkQueue(logger, "EventQueue", false);
        }

        public ExitCode PerformUpgrade(IUpdateableDevice device)
        {
            lock (lockObject)
            {
                // The queue must be running before the update starts, or the progress callbacks
                // would have nowhere to run.
                eventQueue.Start();
                // The firmware file is validated before the device is even checked for null.
                buildVectorValidator.ValidateBuildVectorFile(fwuConfiguration.FirmwareFile);
                TargetDevice = device;
                if (TargetDevice == null)
                {
                    throw new NoMatchingDeviceException();
                }

                // A Dranebex-protocol update on an ARM processor is rejected before any updater is
                // created.
                if (TargetDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Dranebex &&
                    environmentInfo.IsArmProcessor)
                {
                    throw new FirmwareUpdateNotSupportedOnArmException();
                }

                fwUpdater = GetFirmwareUpdater(device);
                logger.LogDebug("FW file: " + fwuConfiguration.FirmwareFile);
                logger.LogDebug("Device: " + TargetDevice.Name);
                logger.LogDebug("Selected Updater: " + fwUpdater.GetType().Name);
                // A fresh event per run, so a signal left over from an earlier run cannot end this
                // wait early.
                fwuCompletedEvent = new AutoResetEvent(false);
                // This runs inside the lock, so any progress callback queued while it runs waits
                // for the lock until setup, including the tracking flags, is complete.
                StartFirmwareUpdate();
            }

            // The wait happens outside the lock on purpose: the handlers that set
            // fwuCompletedEvent must take lockObject first, so waiting while holding it would
            // block them until the timeout.
            var timeout = fwUpdater.GetMaxUpdateTimeout();
            logger.LogDebug($"Maximum update timeout: {timeout}");
            if (!fwuCompletedEvent.WaitOne(timeout))
            {
                // A timeout throws instead of returning globalExitCode, so any exit code a handler
                // sets later is never seen by this caller.
                throw new FirmwareUpdateFailedException("FW update timeout");
            }

            return globalExitCode;
        }

        /// <summary>
        /// With no protocol configured, the factory chooses the updater itself; otherwise the
        /// configured text must parse as a FirmwareUpdateProtocolId.
        /// </summary>
        private IFirmwareUpdater GetFirmwareUpdater(IUpdateableDevice device)
        {
            if (string.IsNullOrEmpty(fwuConfiguration.Protocol))
            {
                return firmwareUpdaterFactory.GetFirmwareUpdater(device, fwuConfiguration.FirmwareFile);
            }

            // Enum.TryParse also accepts numeric strings, so a value such as "3" parses even when
            // no member is named by it.
            if (Enum.TryParse(fwuConfiguration.Protocol, out FirmwareUpdateProtocolId selectedUpdateType))
            {
                return firmwareUpdaterFactory.GetFirmwareUpdater(device, fwuConfiguration.FirmwareFile, selectedUpdateType);
            }

            throw new UnknownFirmwareUpdateProtocolException();
        }

        /// <summary>
        /// A Region or TuneRegion of zero or less leaves the updater's own value untouched, while
        /// the language always gets set: LanguageCode 0 becomes LanguageCodeConstants.EnUs.
        /// </summary>
        private void SetFirmwareConfiguration(FirmwareConfiguration configuration)
        {
            if (configuration.Region > 0)
            {
                fwUpdater.LanguagePackRegion = configuration.Region;
            }

            fwUpdater.LanguageCode = configuration.LanguageCode > 0 ? configuration.LanguageCode : LanguageCodeConstants.EnUs;

            if (configuration.TuneRegion > 0)
            {
                fwUpdater.TunePackRegion = configuration.TuneRegion;
            }
        }

        private void StartFirmwareUpdate()
        {
            // These settings are written to the updater before its precondition status is read
            // below.
            fwUpdater.SkipSubtargetUpdateIfUpToDate = fwuConfiguration.SkipSubtargets;
            SetFirmwareConfiguration(fwuConfiguration.FirmwareConfiguration);
            fwUpdater.CreateLogFile = fwuConfiguration.LogSettings.CreateLogFile;

            // Known precondition failures map to their own exceptions; any other non-success
            // status reaches the generic check after the switch.
            switch (fwUpdater.PreconditionStatus)
            {
                case PreconditionStatusCode.HeadsetNotDocked:
                    throw new HeadsetNotDockedException("Error: Headset not docked");
                case PreconditionStatusCode.HeadsetNotConnected:
                    throw new HeadsetNotConnectedException("Error: Headset not connected");
                case PreconditionStatusCode.DfuDriverLoadFailed:
                    throw new DfuDriverLoadingException("Error: Failed to load DFU driver");
                case PreconditionStatusCode.RegionNotFoundInBuildVector:
                    throw new RegionNotFoundInBuildVectorException();
                case PreconditionStatusCode.LanguageNotFoundInBuildVector:
                    throw new LanguageNotFoundInBuildVectorException();
                case PreconditionStatusCode.InvalidBuildVector:
                    throw new InvalidBuildVectorException();
                case PreconditionStatusCode.FirmwareDoesNotMatchDevice:
                    throw new FirmwareDoesNotMatchDeviceException();
                case PreconditionStatusCode.HaveSameVersion:
                    throw new FirmwareAlreadyUpToDateException();
                case PreconditionStatusCode.BatteryTooLowForOtaUpdate:
                    throw new BatteryTooLowForOtaUpdateException();
                case PreconditionStatusCode.ChargingCaseBatteryLevelTooLow:
                    throw new ChargingCaseBatteryLevelTooLowException();
            }

            if (fwUpdater.PreconditionStatus != PreconditionStatusCode.Success)
            {
                throw new PreconditionsNotSatisfiedException(fwUpdater.PreconditionStatus);
            }

            // Recovery-mode devices skip the whole block below: no downgrade or minimum-version
            // checks, and no serial number read, so no normal-mode tracking is set up for them.
            var fwVersionInFwFile = fwUpdater.FirmwareFileVersion;

            if (!TargetDevice.IsRecovery)
            {
                logger.LogDebug($"Going to update from {TargetDevice.FirmwareVersion} to {fwVersionInFwFile}");
                // A downgrade needs permission from the device or from the configuration;
                // GN-protocol devices must also pass the version constraints loaded from the XML
                // file.
                if (fwVersionInFwFile.IsDowngradeFrom(TargetDevice.FirmwareVersion))
                {
                    if (!TargetDevice.AllowFirmwareDowngrade && !fwuConfiguration.AllowDowngrade)
                    {
                        throw new DowngradeNotAllowedException("Downgrade not allowed");
                    }

                    if (TargetDevice.HasGnProtocolSupport)
                    {
                        var constraints = constraintsService.LoadConstraintsFromFile(fwuConfiguration.FwVersionConstraintsXmlFilename);
                        if (!TargetDevice.IsFirmwareVersionAllowed(constraints, fwVersionInFwFile))
                        {
                            throw new DowngradeNotAllowedException("Downgrade not allowed for desired FW version");
                        }
                    }
                }

                // This check applies to upgrades and allowed downgrades alike.
                if (TargetDevice.IsCurrentFwVersionBelowRequiredMinimumForUpdate())
                {
                    throw new FailedToStartUpdateException("Device FW does not meet minimum required FW version for update to start");
                }

                // For OTA devices that must go back into the cradle, the serial read is skipped,
                // which leaves trackedDeviceSerialNumber unset and turns off tracking later.
                if (TargetDevice.OtaUpdate && TargetDevice.MustBeDockedInCradleAfterFwUpdate)
                {
                    // Skip getting serial number read because it will fail since the device must be docked in the cradle
                }
                else
                {
                    // Retrieve serial number to be able to track the device after the firmware update
                    if (TargetDevice.HasGnProtocolSupport)
                    {
                        // A failed serial read is logged and does not stop the update; it only
                        // means the device is not tracked afterwards.
                        try
                        {
                            trackedDeviceSerialNumber = TargetDevice.GetSerialNumber();
                            logger.LogDebug($"Updating device with serial number: {trackedDeviceSerialNumber}");
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(ex, "Could not read device serial number");
                        }
                    }
                }
            }

            // The handler is attached before StartUpdate, so progress reported as soon as the
            // update starts is not lost.
            fwUpdater.ProgressChanged += ProgressChanged;
            progressMonitor.ProgressChanged(0, ProgressState.Starting);
            logger.LogDebug("Firmware update started");
            bool status = fwUpdater.StartUpdate();
            if (!status)
            {
                progressMonitor.ProgressChanged(100, ProgressState.Error);
                logger.LogDebug("Failed to start firmware update");

                // When StartUpdate fails, PreconditionStatus is read again so that battery, region
                // and language causes keep their own exceptions; anything else becomes
                // FailedToStartUpdateException.
                switch (fwUpdater.PreconditionStatus)
                {
                    case PreconditionStatusCode.BatteryTooLowForOtaUpdate:
                        throw new BatteryTooLowForOtaUpdateException();
                    case PreconditionStatusCode.ChargingCaseBatteryLevelTooLow:
                        throw new ChargingCaseBatteryLevelTooLowException();
                    case PreconditionStatusCode.RegionNotFoundInBuildVector:
                        throw new RegionNotFoundInBuildVectorException();
                    case PreconditionStatusCode.LanguageNotFoundInBuildVector:
                        throw new LanguageNotFoundInBuildVectorException();
                    default:
                        throw new FailedToStartUpdateException();
                }
            }

            // Some devices do not return serial number after updating FW so track them by polling serial number
            if (trackedDeviceSerialNumber != null && !fwuConfiguration.DfuProductIds.Contains(DfuProductId.CphAdvanceBaseBc) && !fwuConfiguration.ProductIds.Contains(DfuProductId.CphAdvanceBaseBc))
            {
                // When the serial number is rewritten, DranebexSerialNumberModifier decides when
                // the run ends, so polling here is only set up when no rewrite happens and the
                // product is not CphAdvanceBaseBc in either list.
                if(!ChangeSerialNumber)
                {
                    trackDeviceAttached = true;
                    trackDeviceAttachedRetries = 0;
                }
            }
        }

        /// <summary>
        /// Called by the updater and only queues work; the work reports progress and, on the final
        /// event, chooses the exit code and either signals completion or starts polling.
        /// </summary>
        private void ProgressChanged(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded,
            string message)
        {
            eventQueue.AddWork(() =>
            {
                lock (lockObject)
                {
                    try
                    {
                        progressMonitor.ProgressChanged(percentCompleted, ProgressState.Updating);
                        logger.LogDebug($"{percentCompleted}% completed ({message})");
                        // Events that are not final only forward the percentage; only the final
                        // event decides the outcome.
                        if (updateEnded)
                        {
                            if (status ==
                                FirmwareUpdateProgressStatus.NormalModeUpdateSuccessfullyCompleted)
                            {
                                // On success with a serial rewrite, the modifier takes over: this
                                // returns without setting fwuCompletedEvent, and
                                // SerialNumberModifierOnProgressChanged sets it later.
                                if (ChangeSerialNumber)
                                {
                                    snModifier = new DranebexSerialNumberModifier(logger,
                                        TargetDevice.UsbOtaUpdate,
                                        deviceInfoService,
                                        deviceFactory,
                                        trackedDeviceSerialNumber,
                                        driverService);

                                    snModifier.ProgressChanged += SerialNumberModifierOnProgressChanged;
                                    snModifier.AppendFirmwareVersionToSerialNumber(TargetDevice.FirmwareUpdateModeProductId.Value);
                                    return;
                                }
                                else
                                {
                                    progressMonitor.ProgressChanged(percentCompleted, ProgressState.Complete);
                                    logger.LogDebug("Firmware update successfully completed");
                                    // The cradle requirement is checked before the power-cycle
                                    // requirement, so a device that needs both reports
                                    // SuccessButEarbudsMustBePlacedInCradle.
                                    if (TargetDevice.MustBeDockedInCradleAfterFwUpdate)
                                    {
                                        this.globalExitCode = ExitCode.SuccessButEarbudsMustBePlacedInCradle;
                                    }
                                    else if (TargetDevice.MustBePowerCycledAfterFirmwareUpdate)
                                    {
                                        this.globalExitCode = ExitCode.SuccessButPowerCycleRequired;
                                    }
                                    else
                                    {
                                        this.globalExitCode = ExitCode.Success;
                                    }
                                }
                            }
                            else
                            {
                                // Clearing tracking on failure means the event is set right away
                                // below instead of waiting for a device that may never come back.
                                trackDeviceAttached = false;
                                progressMonitor.ProgressChanged(100, ProgressState.Error);
                                logger.LogDebug("Firmware update failed with error: " + message);
                                MapErrorStatusToExitCode(status);
                            }

                            // On success with tracking enabled, completion waits for
                            // OnReturnToNormalModeTimerTick to find the device or give up.
                            if (trackDeviceAttached)
                            {
                                logger.LogDebug(
                                    $"Waiting for device (SN: {trackedDeviceSerialNumber}) to return to normal mode...");
                                // One-shot: the first scan is after 5 s, and an infinite period
                                // disables repeating.
                                returnToNormalModeTimer = new Timer(OnReturnToNormalModeTimerTick, null, 5000, Timeout.Infinite);
                            }
                            else
                            {
                                fwuCompletedEvent.Set();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Unexpected exception: " + ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Stopping the timer first means it stays quiet while the queued scan is pending; every
        /// path that keeps polling re-arms it explicitly.
        /// </summary>
        private void OnReturnToNormalModeTimerTick(object state)
        {
            returnToNormalModeTimer.Change(Timeout.Infinite, Timeout.Infinite);
            eventQueue.AddWork(() =>
            {
                lock (lockObject)
                {
                    logger.LogDebug(
                        $"Waiting for device (SN: {trackedDeviceSerialNumber}) to return to normal mode...");
                    try
                    {
                        // While drivers are still installing, the scan is put off by 3 s without
                        // using up a retry.
                        if (driverService.IsDriverInstallationInProgress())
                        {
                            logger.LogDebug("Waiting for driver installation to complete...");
                            returnToNormalModeTimer.Change(3000, Timeout.Infinite);
                            return;
                        }

                        // Only devices from this vendor that support the GN protocol are asked for
                        // their serial number.
                        var attachedHidDevices = deviceInfoService.GetAttachedHidDevices(VendorId.Fenlario);
                        var attachedDevices = attachedHidDevices.ToArray();
                        foreach (var deviceInfo in attachedDevices)
                        {
                            try
                            {
                                if (deviceInfo.IsGnProtocolSupported)
                                {
                                    logger.LogDebug("Device detected. Reading serial number...");
                                    // The HID and protocol objects are disposed after each device,
                                    // whether the read works or throws.
                                    using var usbHidDevice = new UsbHidDevice(logger, deviceInfo);
                                    using var gnp = new GnProtocolOverUsbHid(logger, usbHidDevice);
                                    // The serial number is read at the target device's GNP
                                    // address, and a match is judged by equality with the value
                                    // read before the update.
                                    var snString = GnpIdentId.Read(gnp, TargetDevice.GnpAddress);
                                    var sn = SerialNumber.Parse(snString);
                                    logger.LogDebug($"Detected device (SN: {sn})");
                                    if (sn == trackedDeviceSerialNumber)
                                    {
                                        trackDeviceAttached = false;
                                        logger.LogDebug("Tracked device detected in normal mode");
                                        fwuCompletedEvent.Set();
                                        return;
                                    }
                                }
                            }
                            catch (GnpNackException ex)
                            {
                                logger.LogDebug(ex,
                                    $"The device {deviceInfo.Name} NACKed the serial number read request.");
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex,
                                    $"Could not read device serial number: {ex.Message} from {deviceInfo.Name}");
                            }
                        }

                        // The post-increment allows 20 re-arms: scans made with the counter at 0
                        // to 19 re-arm the timer, and the 21st scan ends the wait, about 5 + 20 ×
                        // 5 = 105 s plus scan and driver-wait time.
                        if (trackDeviceAttachedRetries++ < 20)
                        {
                            returnToNormalModeTimer.Change(5000, Timeout.Infinite);
                            return;
                        }

                        // When polling gives up, the run is reported as an error with
                        // ReturnToNormalModeTimeout, even though the firmware update itself
                        // reported success.
                        progressMonitor.ProgressChanged(100, ProgressState.Error);
                        logger.LogDebug("Return to normal mode timeout");
                        globalExitCode = ExitCode.ReturnToNormalModeTimeout;
                        fwuCompletedEvent.Set();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Unexpected exception: " + ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// SerialNumberModifier progress event handler
        /// </summary>
        /// <param name="status">Status</param>
        void SerialNumberModifierOnProgressChanged(DranebexSerialNumberModifier.ProgressStatus status)
        {
            // Queued like the updater callbacks. Only the statuses listed below end the run; any
            // other status is just logged.
            eventQueue.AddWork(() =>
            {
                lock (lockObject)
                {
                    try
                    {
                        logger.LogDebug("SerialNumberModifierOnProgressChanged status: " + status);
                        switch (status)
                        {
                            case DranebexSerialNumberModifier.ProgressStatus.NormalModeDeviceDetectionTimeout:
                            case DranebexSerialNumberModifier.ProgressStatus.DeviceAlreadyInDfuMode:
                            case DranebexSerialNumberModifier.ProgressStatus.EnterDfuModeFailed:
                            case DranebexSerialNumberModifier.ProgressStatus.DfuModeDeviceDetectionTimeout:
                            case DranebexSerialNumberModifier.ProgressStatus.Failed:
                                // The firmware is already updated at this point, so a failed
                                // serial rewrite still reports progress as Complete and uses a
                                // success exit code that marks the rewrite failure.
                                progressMonitor.ProgressChanged(100, ProgressState.Complete);
                                logger.LogDebug($"Serial number update failed - status = {status}");
                                globalExitCode = ExitCode.SuccessButSerialNumberUpdateFailed;
                                fwuCompletedEvent.Set();
                                break;
                            case DranebexSerialNumberModifier.ProgressStatus.Completed:
                                progressMonitor.ProgressChanged(100, ProgressState.Complete);
                                logger.LogDebug($"Serial number update complete - status = {status}");
                                // A successful serial rewrite always ends with
                                // SuccessButPowerCycleRequired.
                                globalExitCode = ExitCode.SuccessButPowerCycleRequired;
                                fwuCompletedEvent.Set();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Unexpected exception: " + ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Turns a final non-success updater status into the process exit code; for example
        /// DeviceNotFound becomes HeadsetNotConnected, and any status not listed becomes
        /// FirmwareUpdateFailed.
        /// </summary>
        private void MapErrorStatusToExitCode(FirmwareUpdateProgressStatus status)
        {
            ExitCode exitCode;
            switch (status)
            {
                case FirmwareUpdateProgressStatus.HeadsetNotDocked:
                    exitCode = ExitCode.HeadsetNotDocked;
                    break;
                case FirmwareUpdateProgressStatus.PreconditionsNotSatisfied:
                    exitCode = ExitCode.PreconditionsNotSatisfied;
                    break;
                case FirmwareUpdateProgressStatus.NormalModeTimeout:
                    exitCode = ExitCode.ReturnToNormalModeTimeout;
                    break;
                case FirmwareUpdateProgressStatus.DeviceNotFound:
                    exitCode = ExitCode.HeadsetNotConnected;
                    break;
                case FirmwareUpdateProgressStatus.FailedToDetectMassStorageDevice:
                    exitCode = ExitCode.FailedToDetectUsbMassStorageDevice;
                    break;
                default:
                    exitCode = ExitCode.FirmwareUpdateFailed;
                    break;
            }

            this.globalExitCode = exitCode;
        }

        #region IDisposable Implementation
        /// <summary>
        /// All work happens only on the disposing path, under the lock, so it cannot overlap a
        /// queued handler that is running.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (lockObject)
                {
                    // The queue is stopped before the objects its handlers use are disposed.
                    eventQueue.Stop();
                    fwuCompletedEvent?.Dispose();
                    // The manager disposes the device passed to PerformUpgrade, so callers must
                    // not keep using it afterwards.
                    TargetDevice?.Dispose(); 
                    fwUpdater?.Dispose();
                    returnToNormalModeTimer?.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which does nothing, so unmanaged cleanup relies on
        /// an explicit Dispose call.
        /// </summary>
        ~FwuManager()
        {
            Dispose(false);
        }
        #endregion
    }
}
