/*
 * Uses two one-shot timers as a state machine. It reads a Fenlario device's firmware version, puts
 * the device into DFU mode, and then appends that version as hex to the USB serial number through
 * the PS key API. The entry call first waits, polling every 100 ms, until no device with the DFU
 * product id is attached. A second timer then polls for the device in normal mode, records its
 * version and enters DFU mode. After that it polls until the DFU product id shows up and writes
 * the serial number. Outcomes are reported only through ProgressChanged, usually from timer
 * threads, and each timer is disposed when its phase ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BluecorePsKeyApi;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CydaZo.Devices;
using Microsoft.Extensions.Logging;

namespace CydaZo.Helpers
{
    internal class DranebexSerialNumberModifier
    {
        /// <summary>
        /// Phase of the device detection timer: first finding the device in normal mode to read its
        /// version and switch it, then waiting for it to reappear in DFU mode.
        /// </summary>
        private enum InternalState
        {
            DetectingDeviceInNormalMode,
            DetectingDeviceInDfuMode
        }

        /// <summary>
        /// Completed, Failed and every timeout or failure value end the run by disposing the active
        /// timer, while DetectingDeviceInDfuMode only reports progress.
        /// </summary>
        public enum ProgressStatus
        {
            NormalModeDeviceDetectionTimeout,
            DeviceAlreadyInDfuMode,
            EnterDfuModeFailed,
            DetectingDeviceInDfuMode,
            DfuModeDeviceDetectionTimeout,
            Completed,
            Failed
        }

        /// <summary>
        /// Counters are pre-incremented and compared with &gt;, so a phase gives up on its 21st
        /// failed check; with 3000 ms polls that is about 63 s.
        /// </summary>
        private const int MAX_DEVICE_DETECTION_RETRIES = 20;
        private const int MAX_NORMAL_MODE_DETECTION_RETRIES = 20;
        /// <summary>
        /// Reset to 0 when normal-mode detection starts and again on switching to DFU mode, so each
        /// detection phase gets its own retry budget.
        /// </summary>
        private int deviceDetectionRetryCount = 0;
        private int normalModeDetectionRetryCount = 0;
        /// <summary>
        /// Product id the device has in DFU mode; it identifies DFU-mode devices in the USB list
        /// and picks the normal-mode device whose FirmwareUpdateModeProductId equals it.
        /// </summary>
        private int dfuModePid;
        /// <summary>
        /// Hex text built from major, minor and build with two digits each, e.g. version 1.2.10
        /// gives 01020A; set in normal mode and written in DFU mode.
        /// </summary>
        private string serialNumberAppendix;
        private InternalState currentState = InternalState.DetectingDeviceInNormalMode;

        private readonly ILogger logger;
        private readonly bool isUsbOta;
        private readonly IUsbDeviceInfoService deviceInfoService;
        private readonly IDeviceFactory deviceFactory;
        /// <summary>
        /// When null, the first normal-mode device with the DFU product id is taken without reading
        /// its serial number.
        /// </summary>
        private readonly SerialNumber serialNumber;
        private readonly IDriverService driverService;
        private readonly Timer deviceDetectionTimer;
        private readonly Timer normalModeDetectionTimer;

        public delegate void ProgressHandler(ProgressStatus status);

        public event ProgressHandler ProgressChanged;

        public DranebexSerialNumberModifier(ILogger logger, bool isUsbOta, IUsbDeviceInfoService deviceInfoService, IDeviceFactory deviceFactory, SerialNumber serialNumber, IDriverService driverService)
        {
            this.logger = logger;
            this.isUsbOta = isUsbOta;
            this.deviceInfoService = deviceInfoService;
            this.deviceFactory = deviceFactory;
            this.serialNumber = serialNumber;
            this.driverService = driverService;

            // Both timers start with an infinite due time, so nothing fires until Change is
            // called.
            this.deviceDetectionTimer = new Timer(DeviceDetectionTimerTick);
            this.normalModeDetectionTimer = new Timer(NormalModeDetectionTimerTick);
        }

        /// <summary>
        /// Returns after the first synchronous check; the result arrives later through
        /// ProgressChanged.
        /// </summary>
        public void AppendFirmwareVersionToSerialNumber(int dfuPid)
        {
            this.dfuModePid = dfuPid;
            AppendFirmwareVersionToSerialNumber();
        }

        /// <summary>
        /// While a device with the DFU product id is attached, it re-checks on
        /// normalModeDetectionTimer; once none is attached, it hands over to the device detection
        /// timer.
        /// </summary>
        private void AppendFirmwareVersionToSerialNumber()
        {
            if (this.deviceInfoService.GetAttachedUsbDevices(VendorId.Fenlario).Any(p => p.ProductId.Value == this.dfuModePid))
            {
                //DFU mode device is still connected. Restart detection timer.
                if (++normalModeDetectionRetryCount > MAX_NORMAL_MODE_DETECTION_RETRIES)
                {
                    // On the 21st sighting, after roughly 2 s of 100 ms polls, the run ends with
                    // DeviceAlreadyInDfuMode.
                    this.normalModeDetectionTimer.Dispose();
                    this.ProgressChanged?.Invoke(ProgressStatus.DeviceAlreadyInDfuMode);
                }
                else
                {
                    this.logger.LogDebug("DranebexSerialNumberModifier: Device is still in DFU mode. Restart retry timer.");
                    // Every Change here uses an infinite period, so each tick fires once and must
                    // reschedule itself to poll again.
                    this.normalModeDetectionTimer.Change(100, Timeout.Infinite);
                }
            }
            else
            {
                normalModeDetectionTimer.Dispose();

                this.logger.LogDebug("DranebexSerialNumberModifier: Starting device detection timer");
                this.deviceDetectionRetryCount = 0;
                // Over-the-air devices reached over USB get 10 s instead of 3 s, both as the first
                // delay and between normal-mode retries.
                this.deviceDetectionTimer.Change(isUsbOta ? 10000 : 3000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for both phases; each path either reschedules the timer for
        /// another try or disposes it and raises a final status.
        /// </summary>
        private void DeviceDetectionTimerTick(object state)
        {
            // While drivers are installing, the tick is postponed by 2 s without using up a retry.
            if (this.driverService.IsDriverInstallationInProgress())
            {
                this.logger.LogDebug("DranebexSerialNumberModifier: Driver installation is in progress");
                this.deviceDetectionTimer.Change(2000, Timeout.Infinite);
                return;
            }

            switch (this.currentState)
            {
                case InternalState.DetectingDeviceInNormalMode:
                    {
                        var devicesInNormalMode = new List<IDevice>();
                        var devicesInUpdateMode = new List<IRecoverableDevice>();
                        IDevice matchingDevice = null;
                        // Each tick rebuilds the device lists, so every device object created here
                        // must be disposed or kept as the match.
                        GetAvailableDevices(devicesInNormalMode, devicesInUpdateMode); //Filter to only fenlario devices

                        foreach (var device in devicesInNormalMode)
                        {
                            // Takes the first device whose DFU product id matches and, if a serial
                            // number was given, whose serial number read at its primary address
                            // equals it; every other device is disposed so that only the match
                            // stays open.
                            if (matchingDevice == null && device.FirmwareUpdateModeProductId.Value == this.dfuModePid)
                            {
                                if (this.serialNumber != null)
                                {
                                    var sn = device.GetSerialNumber((byte)device.PrimaryGnpAddress);
                                    if (this.serialNumber == sn)
                                    {
                                        matchingDevice = device;
                                    }
                                    else
                                    {
                                        device.Dispose();
                                    }
                                }
                                else
                                {
                                    matchingDevice = device;
                                }
                            }
                            else
                            {
                                device.Dispose();
                            }
                        }

                        if (matchingDevice == null)
                        {
                            // No match: retry until the limit, then end with
                            // NormalModeDeviceDetectionTimeout.
                            if (++deviceDetectionRetryCount > MAX_DEVICE_DETECTION_RETRIES)
                            {
                                this.deviceDetectionTimer.Dispose();
                                this.ProgressChanged?.Invoke(ProgressStatus.NormalModeDeviceDetectionTimeout);
                            }
                            else
                            {
                                this.deviceDetectionTimer.Change(isUsbOta ? 10000 : 3000, Timeout.Infinite);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Captured before the device is disposed below, because
                                // ChangeSerialNumber later writes it without any device object.
                                this.serialNumberAppendix = string.Format("{0:X02}{1:X02}{2:X02}", matchingDevice.FirmwareVersion.Version.Major, matchingDevice.FirmwareVersion.Version.Minor, matchingDevice.FirmwareVersion.Version.Build);

                                //Enter DFU mode and change state, restart retry timer
                                matchingDevice.EnterFwUpdateMode();
                                // The state changes only after EnterFwUpdateMode returns; if it
                                // throws, the state is unchanged and the run ends with
                                // EnterDfuModeFailed.
                                this.currentState = InternalState.DetectingDeviceInDfuMode;
                                this.ProgressChanged?.Invoke(ProgressStatus.DetectingDeviceInDfuMode);

                                // Fresh retry budget and a fixed 3 s poll for the DFU phase,
                                // whatever isUsbOta is.
                                deviceDetectionRetryCount = 0;
                                deviceDetectionTimer.Change(3000, Timeout.Infinite);
                            }
                            catch (Exception ex)
                            {
                                this.logger.LogDebug(ex, "EnterFwUpdateMode exception: " + ex.Message);
                                //Failed to enter DFU mode, end timer and give up
                                this.deviceDetectionTimer.Dispose();
                                this.ProgressChanged?.Invoke(ProgressStatus.EnterDfuModeFailed);
                            }
                            // Runs after both the success path and the catch.
                            matchingDevice.Dispose();
                        }
                        break;
                    }
                case InternalState.DetectingDeviceInDfuMode:
                    {
                        // The DFU phase only looks for the DFU product id in the plain USB device
                        // list; it does not check the serial number.
                        if (!this.deviceInfoService.GetAttachedUsbDevices(VendorId.Fenlario).Any(p => p.ProductId.Value == this.dfuModePid))
                        {
                            if (++deviceDetectionRetryCount > MAX_DEVICE_DETECTION_RETRIES)
                            {
                                this.deviceDetectionTimer.Dispose();
                                this.ProgressChanged?.Invoke(ProgressStatus.DfuModeDeviceDetectionTimeout);
                            }
                            else
                            {
                                this.deviceDetectionTimer.Change(3000, Timeout.Infinite);
                            }
                        }
                        else
                        {
                            // Disposed before the write, so no further tick is scheduled whether
                            // the write succeeds or fails.
                            this.deviceDetectionTimer.Dispose();

                            //Change serial number
                            if (ChangeSerialNumber())
                            {
                                this.ProgressChanged?.Invoke(ProgressStatus.Completed);
                            }
                            else
                            {
                                this.ProgressChanged?.Invoke(ProgressStatus.Failed);
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        private void NormalModeDetectionTimerTick(object state)
        {
            AppendFirmwareVersionToSerialNumber(this.dfuModePid);
        }

        /// <summary>
        /// Writes serialNumberAppendix through a new PsKeyApi instance and returns true only for
        /// ReturnCode.OK; any other code, or an exception, which is logged, gives false.
        /// </summary>
        private bool ChangeSerialNumber()
        {
            this.logger.LogDebug($"Appending bytes to serial number {this.serialNumber}");
            try
            {
                ReturnCode result = new PsKeyApi().UpdateSerialNumber(serialNumberAppendix);

                if (result == ReturnCode.OK)
                {
                    this.logger.LogDebug("USB serial number updated");
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "PsKeyApi exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Clears and refills both lists. HID devices that the factory knows as normal devices
        /// become IDevice entries. Then each plain USB device whose product id is not claimed by a
        /// normal device becomes a recoverable device, or a Motion Office device for the two
        /// special product ids. An exception is logged and leaves the lists holding whatever had
        /// been added before it.
        /// </summary>
        private void GetAvailableDevices(List<IDevice> devicesInNormalMode, List<IRecoverableDevice> devicesInUpdateMode)
        {
            devicesInNormalMode.Clear();
            devicesInUpdateMode.Clear();
            try
            {
                //Find all the attached hid devices
                var attachedHidDevices = this.deviceInfoService.GetAttachedHidDevices(VendorId.Fenlario);

                //Create DeviceInfo object for the found devices
                foreach (UsbHidDeviceInfo deviceInfo in attachedHidDevices)
                {
                    //Check division of the found device to determine its type
                    this.deviceFactory.IsKnownDevice(deviceInfo, out bool isDevice, out bool isRecoverableDevice);

                    if (isDevice)
                    {
                        var device = this.deviceFactory.CreateFwuDevice(deviceInfo);
                        if (device != null)
                        {
                            devicesInNormalMode.Add(device);
                        }
                    }
                }

                foreach (VendorId vendorId in new VendorId[] { VendorId.Fenlario })
                {
                    //Find all the attached devices
                    var attachedDevices = this.deviceInfoService.GetAttachedUsbDevices(vendorId);

                    //Create DeviceInfo object for the found devices
                    foreach (UsbDeviceInfo deviceInfo in attachedDevices)
                    {
                        // Compared with NormalModeProductId so that a device already found over
                        // HID is not added again from the USB list.
                        if (!devicesInNormalMode.Any(x => x.NormalModeProductId == deviceInfo.ProductId))
                        {
                            //hid device is not detected, but Fenlario Motion Office and Fenlario Motion Office MS are special cases
                            IRecoverableDevice device = this.deviceFactory.CreateRecoverableDevice(deviceInfo);
                            if (device != null)
                            {
                                devicesInUpdateMode.Add(device);
                            }
                            else if (deviceInfo.VendorId == VendorId.Fenlario)
                            {
                                if (deviceInfo.ProductId == ProductId.MotionOffice || deviceInfo.ProductId == ProductId.MotionOfficeMs)
                                {
                                    devicesInUpdateMode.Add(this.deviceFactory.CreateFenlarioMotionOffice());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Failed to create device.\nException: {ex.Message}");
            }
        }
    }
}
