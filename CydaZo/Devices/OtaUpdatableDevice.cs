/*
 * Presents a headset updated over the air through a parent USB device as an IUpdateableDevice.
 * Descriptive data such as name, update-mode product id, protocol and docking comes from
 * ChildDevice. Live queries such as firmware version and serial number are sent to ParentDevice at
 * GNP address HS1. GetFirmwareUpdater asks the factory for an over-the-air updater and turns its
 * failure codes into specific exceptions. Dispose releases only the parent.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.FirmwareUpdate;
using CydaZo.Helpers;

namespace CydaZo.Devices
{
    public class OtaUpdatableDevice : IUpdateableDevice, IDisposable
    {
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;
        /// <summary>
        /// The factory defaults to null, but GetFirmwareUpdater calls through it, so it must be
        /// supplied before an updater is requested.
        /// </summary>
        public OtaUpdatableDevice(FwuOtaDevice childDevice, FwuDevice parentDevice, IFirmwareUpdaterFactory firmwareUpdaterFactory = null)
        {
            this.ChildDevice = childDevice;
            this.ParentDevice = parentDevice;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public FwuOtaDevice ChildDevice { get; }
        public FwuDevice ParentDevice { get; }

        public string Name => this.ChildDevice.Name;

        /// <summary>
        /// Downgrades are always permitted on this path, unlike UsbUpdatableDevice, which derives
        /// the answer from the device.
        /// </summary>
        public bool AllowFirmwareDowngrade => true;

        public bool OtaUpdate => true;

        public bool UsbOtaUpdate => false;

        public bool HasGnProtocolSupport => this.ParentDevice.HasGnProtocolSupport;

        public ProductId FirmwareUpdateModeProductId => this.ChildDevice.FirmwareUpdateModeProductId;

        public bool MustBeDockedInCradleAfterFwUpdate => this.ChildDevice.MustBeDockedInCradleAfterFwUpdate;

        public bool MustBePowerCycledAfterFirmwareUpdate => this.ParentDevice.MustBePowerCycledAfterFirmwareUpdate;

        /// <summary>
        /// Each read queries the parent at HS1 anew; the value is not stored.
        /// </summary>
        public FirmwareVersion FirmwareVersion => this.ParentDevice.GetFirmwareVersion((int)Address.HS1);

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId => this.ChildDevice.FirmwareUpdateProtocolId;

        public byte GnpAddress => (byte)Address.HS1;

        public bool IsRecovery => false;

        public void Dispose()
        {
            // ChildDevice is not disposed here, only the parent.
            ParentDevice?.Dispose();
        }

        public IFirmwareUpdater GetFirmwareUpdater(string firmwareFile)
        {
            IFirmwareUpdater firmwareUpdater;
            FirmwareUpdaterFactory.ReturnCode result; 
            firmwareUpdater = firmwareUpdaterFactory.GetOverTheAirFirmwareUpdater(this.ParentDevice, firmwareFile, this.ChildDevice, out result);

            if (firmwareUpdater == null)
            {
                // Each known failure code maps to its own exception type, so callers can tell a
                // wrong headset from an unsupported one or an absent one.
                switch (result)
                {
                    case FirmwareUpdaterFactory.ReturnCode.PIDMISMATCH:
                        throw new NoMatchingDeviceException("Connected headset does not match PID");
                    case FirmwareUpdaterFactory.ReturnCode.OTA_FWU_NOT_SUPPORTED:
                        throw new OtaFwuNotSupportedException("Connected headset does not support over-the-air FW update");
                    case FirmwareUpdaterFactory.ReturnCode.DEVICE_NOT_FOUND_IN_RECORD:
                        throw new HeadsetNotConnectedException("No headset connected to dongle");
                    default:
                        // A null updater reported with NO_ERROR is not an error; the method then
                        // returns null.
                        if (result != FirmwareUpdaterFactory.ReturnCode.NO_ERROR)
                        {
                            throw new CreateFirmwareUpdaterException("Unable to create updater. Error: " + result);
                        }
                        break;
                }
            }
            
            return firmwareUpdater;
        }
        public SerialNumber GetSerialNumber()
        {
            return this.ParentDevice.GetSerialNumber((int)Address.HS1);
        }

        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            // The check uses the parent device and the parent's normal-mode product id, with
            // OtaUpdate passed as true.
            return fwVersionConstraints.IsFirmwareDowngradeAllowed(ParentDevice, newVersion, ParentDevice.NormalModeProductId.Value, OtaUpdate);
        }

        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            // Reading FirmwareVersion here queries the headset through the parent again.
            return FwVersionConstraints.IsCurrentFwVersionBelowRequiredMinimumForUpdate(ParentDevice.NormalModeProductId.Value, FirmwareVersion.Version);
        }
    }
}
