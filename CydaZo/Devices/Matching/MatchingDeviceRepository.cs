/*
 * Collects match candidates for firmware update: known normal-mode HID devices of
 * VendorId.Fenlario, the hubs they are attached through, children built behind dongles,
 * PanaCastMatchingDevice entries and known DFU-compatible devices as recoverable entries.
 * GetAvailableDevices merges these lists, adds a recoverable entry only where no equal entry
 * exists, and groups the result by serial number. The HID scans handle non-dongle devices before
 * dongles. Failures to create a device are logged and skip that device instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.Logging;

namespace CydaZo.Devices.Matching
{
    public class MatchingDeviceRepository : IMatchingDeviceRepository
    {
        private readonly ILogger logger;
        private readonly IUsbDeviceInfoService deviceInfoService;
        private readonly IDeviceFactory deviceFactory;
        private readonly IHubService hubService;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;

        public MatchingDeviceRepository(ILogger logger, IUsbDeviceInfoService deviceInfoService,
            IDeviceFactory deviceFactory, IHubService hubService, IPanaCastApiFactory panaCastApiFactory,
            IFirmwareUpdaterFactory firmwareUpdaterFactory)
        {
            this.logger = logger;
            this.deviceInfoService = deviceInfoService;
            this.deviceFactory = deviceFactory;
            this.hubService = hubService;
            this.panaCastApiFactory = panaCastApiFactory;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public IReadOnlyList<MatchingDevice> GetAvailableDevices()
        {
            // ToList runs the lazy scans now, in this order: USB devices with their hubs, dongle
            // children, then PanaCast devices.
            var availableDevices = GetAvailableUsbDevices().ToList();
            availableDevices.AddRange(GetAvailableChildDevices());
            availableDevices.AddRange(GetPanaCastDevices());
            foreach (var recoverableDevice in GetRecoverableDevices())
            {
                // Recoverable entries compare by vendor and product ID, so a recoverable device is
                // dropped when any entry already collected has the same pair.
                if (availableDevices.Any(d => recoverableDevice.Equals(d)) == false)
                {
                    availableDevices.Add(recoverableDevice);
                }
            }

            logger.LogDebug("Available devices for matching: " + string.Join(", ", availableDevices.Select(d => d.Name)));

            // Entries with equal serial numbers end up in one group; reading SerialNumber here may
            // query the device itself.
            return availableDevices.GroupBy(d => d.SerialNumber)
                .Select(CreateDeviceGroups).ToArray();
        }

        private MatchingDevice CreateDeviceGroups(IGrouping<SerialNumber, MatchingDevice> deviceGroup)
        {
            // A group of one is returned as the device itself; two or more become a DeviceGroup
            // keyed by the shared serial number.
            if (deviceGroup.Count() <= 1) return deviceGroup.First();
            return new DeviceGroup(deviceGroup.Key, deviceGroup);
        }

        private IEnumerable<MatchingDevice> GetAvailableUsbDevices()
        {
            var devices = GetPrioritizedListOfAttachedDevices();

            foreach (var device in devices)
            {
                if (!deviceFactory.IsKnownDevice(device, out var isNormalModeDevice, out _))
                {
                    logger.LogWarning($"Could not find firmware update info for {device.DeviceInstanceId}. It is not known.");
                    continue;
                }
                // Known devices matched only by their firmware update mode ids are skipped here.
                if (!isNormalModeDevice) continue;
                // A null result means creation failed and was logged; a device with a MotionOffice
                // product ID is then still listed, as a recoverable entry.
                var fwuDevice = CreateFwuDevice(device);
                if (fwuDevice == null)
                {
                    if (IsMotionOffice(device))
                    {
                        yield return new RecoverableMotionOffice(device, deviceFactory.CreateFenlarioMotionOffice());
                    }
                    continue;
                }
                yield return new UsbMatchingDevice(fwuDevice, device);
                
                // A hub entry follows its device only when the device is attached through a hub.
                if (!hubService.IsAttachedThroughHub(fwuDevice)) continue;
                yield return hubService.CreateHub(fwuDevice, device);
            }
        }

        private bool IsMotionOffice(UsbHidDeviceInfo deviceInfo)
        {
            return deviceInfo.VendorId == VendorId.Fenlario && 
                   (deviceInfo.ProductId == ProductId.MotionOffice ||
                    deviceInfo.ProductId == ProductId.MotionOfficeMs);
        }

        /// <summary>
        /// Yields one child entry for each known normal-mode dongle that supports Gn protocol and
        /// whose child the factory can create.
        /// </summary>
        public IEnumerable<ChildMatchingDevice> GetAvailableChildDevices()
        {
            var devices = GetPrioritizedListOfAttachedDevices();

            foreach (var device in devices)
            {
                if (!DongleContainer.IsDongle(device) || !deviceFactory.IsKnownDevice(device, out var isNormalModeDevice, out _))
                {
                    continue;
                }
                
                if (!isNormalModeDevice || !device.IsGnProtocolSupported) continue;

                var dongle = CreateFwuDevice(device);
                if (dongle == null) continue;

                ChildMatchingDevice matchingDevice = null;
                // A GnpNackException skips the dongle silently; any other exception is logged; in
                // both cases nothing is yielded for that dongle.
                try
                {
                    // The dongle reports the firmware update mode product ID at address HS1, the
                    // factory builds the child from it, and a null child skips the dongle.
                    var productId = dongle.GetDfuPid(Address.HS1);
                    var child = deviceFactory.CreateOtaDevice(productId);
                    if (child == null) continue;

                    matchingDevice = new ChildMatchingDevice(dongle, child, firmwareUpdaterFactory);
                }
                catch (GnpNackException)
                {
                }
                catch (Exception e)
                {
                    logger.LogError(e, "An unexpected exception occured when looking for child devices: " + e.Message);
                }
                // The yield sits outside the try block because C# does not allow yield return
                // inside a try that has a catch clause.
                if (matchingDevice != null)
                    yield return matchingDevice;
            }

        }

        private IEnumerable<MatchingDevice> GetPanaCastDevices()
        {
            // Lists every attached USB device of that vendor without checking whether it is known.
            return deviceInfoService.GetAttachedUsbDevices(VendorId.AltiaSystems)
                .Select(device => new PanaCastMatchingDevice(device, panaCastApiFactory));
        }

        private IEnumerable<MatchingDevice> GetRecoverableDevices()
        {
            // Scans all attached USB devices of the vendor, not only HID ones, and keeps those the
            // factory knows and reports as DFU compatible.
            foreach (var device in deviceInfoService.GetAttachedUsbDevices(VendorId.Fenlario))
            {
                if (!deviceFactory.IsKnownDevice(device, out var _, out var isDfuCompatible))
                {
                    continue;
                }
                if (!isDfuCompatible) continue;
                
                var recoverableDevice = deviceFactory.CreateRecoverableDevice(device);
                yield return new RecoverableMatchingDevice(device, recoverableDevice);
            }
        }
        private List<UsbHidDeviceInfo> GetPrioritizedListOfAttachedDevices()
        {
            var devices = deviceInfoService.GetAttachedHidDevices(VendorId.Fenlario);

            // Non-dongle devices come first and dongles last, so each scan handles core devices
            // before dongles.
            var coreDevices = devices.Where(d => !DongleContainer.IsDongle(d)).ToList();
            coreDevices.AddRange(devices.Where(DongleContainer.IsDongle).ToList());

            return coreDevices;
        }

        /// <summary>
        /// Any exception from the factory is logged and turned into null, so one failing device
        /// does not stop the scan.
        /// </summary>
        private FwuDevice CreateFwuDevice(UsbHidDeviceInfo device)
        {
            try
            {
                return deviceFactory.CreateFwuDevice(device);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed creating FWU device.");
            }
            return null;
        }
    }
}
