/*
 * Decides whether a device is reached through a desk hub, and switches such a hub into DFU mode.
 * SetHubInDfuMode starts a Fenlario scanner and sends a GNP write to the DESK_HUB address. It then
 * blocks for up to 10 seconds on an AutoResetEvent. The scanner's device-added handler sets that
 * event when a device with a hub DFU product id appears. The flag and the event are shared between
 * the blocking call and the handler. The result is a RecoverableDevice built from the scanner's
 * list of attached devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CydaZo.Devices.Matching;
using CydaZo.FirmwareUpdate;
using Microsoft.Extensions.Logging;
using System.Threading;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;

namespace CydaZo.Devices
{
    public class HubService : IHubService, IDisposable
    {
        private readonly IUsbDeviceScannerFactory _deviceScannerFactory;
        private readonly IDeviceFactory _deviceFactory;
        private readonly ILogger<HubService> _logger;
        private readonly IFirmwareUpdaterFactory _firmwareUpdaterFactory;
        private bool _waitingForHubInDfuMode;
        private AutoResetEvent _hubInDfuModeEvent;
        /// <summary>
        /// Product ids a hub reports in DFU mode. The same list excludes hubs in
        /// IsAttachedThroughHub and matches arrivals in the handler.
        /// </summary>
        private static readonly List<int> hubDfuPids = new List<int> { DfuProductId.Link950 };

        /// <summary>
        /// Creates the hub service.
        /// </summary>
        /// <param name="deviceScannerFactory">The device scanner factory.</param>
        /// <param name="deviceFactory">A device factory.</param>
        public HubService(IUsbDeviceScannerFactory deviceScannerFactory, IDeviceFactory deviceFactory, ILogger<HubService> logger, IFirmwareUpdaterFactory firmwareUpdaterFactory)
        {
            _deviceScannerFactory = deviceScannerFactory;
            _deviceFactory = deviceFactory;
            _logger = logger;
            _firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        /// <summary>
        /// Creates the hub.
        /// </summary>
        /// <param name="fwuDevice">The FWU device.</param>
        /// <param name="device">The USB device.</param>
        /// <returns>The matching device for the hub</returns>
        public MatchingDevice CreateHub(FwuDevice fwuDevice, UsbHidDeviceInfo device)
        {
            return new HubMatchingDevice(fwuDevice, device, this, _firmwareUpdaterFactory);
        }

        public bool IsAttachedThroughHub(FwuDevice device)
        {
            try
            {
                // A device whose normal-mode id is itself a hub DFU id is the hub, not something
                // behind it.
                if (hubDfuPids.Contains(device.NormalModeProductId.Value))
                {
                    return false;
                }
                // The serial number is discarded. Any exception from this query makes the method
                // return false.
                device.GetSerialNumber((int)Address.DESK_HUB); // Just checking we can communicate with hub
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public RecoverableDevice SetHubInDfuMode(FwuDevice fwuDevice)
        {
            _logger.LogDebug($"Setting hub {fwuDevice.DeviceInstanceId} in DFU mode");
            // The event from an earlier call is released before it is replaced.
            _hubInDfuModeEvent?.Dispose();
            _hubInDfuModeEvent = new AutoResetEvent(false);
            _waitingForHubInDfuMode = true;

            IUsbDeviceScanner detachScanner = _deviceScannerFactory.CreateScannerFor(VendorId.Fenlario);

            // Subscribing and starting the scanner before the packet is sent means the hub's
            // reappearance cannot arrive unobserved.
            detachScanner.UsbHidDeviceAdded += OnFenlarioUsbHidDeviceAdded;
            detachScanner.StartAsync();
            fwuDevice.SendGnpWritePacket(Address.DESK_HUB, (Subcommand)DFUSubcommand.FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING);
            _logger.LogDebug($"Wating for hub {fwuDevice.DeviceInstanceId} to be in DFU mode");

            // Returns false after 10000 ms without a matching arrival, which leads to the
            // exception below.
            bool success = _hubInDfuModeEvent.WaitOne(10000);
            detachScanner.UsbHidDeviceAdded -= OnFenlarioUsbHidDeviceAdded;

            if (!success)
            {
                throw new FailedToStartUpdateException("Hub was not detected in DFU mode");
            }

            _logger.LogDebug($"Hub {fwuDevice.DeviceInstanceId} detected in DFU mode");

            // Picks the first device in the scanner's attached list whose product id is a hub DFU
            // id.
            var deviceInfo = detachScanner.AttachedUsbDevices.FirstOrDefault(d =>
                hubDfuPids.Contains(d.ProductId.Value));

            return _deviceFactory.CreateRecoverableDevice(deviceInfo);
        }

        private void OnFenlarioUsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            var device = e.Device as UsbHidDeviceInfo;
            if (!_waitingForHubInDfuMode)
            {
                return;
            }

            if (!hubDfuPids.Contains(device.ProductId.Value))
            {
                return;
            }

            // Clearing the flag before signalling means later arrivals during the same call do not
            // set the event again.
            _waitingForHubInDfuMode = false;
            _hubInDfuModeEvent.Set();
        }

        public void Dispose()
        {
            // Releases the event of the most recent SetHubInDfuMode call; each call releases the one before.
            _hubInDfuModeEvent?.Dispose();
        }
    }
}
