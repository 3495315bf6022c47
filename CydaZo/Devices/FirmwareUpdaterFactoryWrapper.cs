/*
 * Picks a firmware updater for a device according to its concrete kind. USB and recovery-mode
 * devices pass their wrapped device straight to the injected factory. An over-the-air device asks
 * for its own updater when the requested protocol is its own, and otherwise goes through the
 * factory's over-the-air call. The two-argument overload supplies the device's own protocol, so an
 * over-the-air device reached that way takes its own path. Any other device kind raises
 * InvalidOperationException.
 */
using System;
using System.Globalization;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;

namespace CydaZo.Devices
{   
    public class FirmwareUpdaterFactoryWrapper : IFirmwareUpdaterFactoryWrapper
    {
        private readonly IFirmwareUpdaterFactory firmwareUpdaterFactory;

        public FirmwareUpdaterFactoryWrapper(IFirmwareUpdaterFactory firmwareUpdaterFactory)
        {
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
        }

        public IFirmwareUpdater GetFirmwareUpdater(IUpdateableDevice device, string firmwareFile, FirmwareUpdateProtocolId protocolId)
        {
            switch (device)
            {
                case UsbUpdatableDevice usb:
                    return GetUsbDeviceUpdater(usb, firmwareFile, protocolId);
                case OtaUpdatableDevice ota:
                    return GetOtaDeviceUpdater(ota, firmwareFile, protocolId);
                case RecoverDevice recover:
                    return GetRecoverDeviceUpdater(recover, firmwareFile, protocolId);
                default:
                    // A null device also lands here, and device.GetType() then throws
                    // NullReferenceException instead of the formatted message.
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown device type: {0}", device.GetType()));
            }
        }

        public IFirmwareUpdater GetFirmwareUpdater(IUpdateableDevice device, string firmwareFile)
        {
            // Reads the protocol from the device before dispatching, so a null device throws here
            // rather than in the switch.
            return GetFirmwareUpdater(device, firmwareFile, device.FirmwareUpdateProtocolId);
        }

        private IFirmwareUpdater GetUsbDeviceUpdater(UsbUpdatableDevice usb, string firmwareFile, FirmwareUpdateProtocolId protocolId)
        {
            return firmwareUpdaterFactory.GetFirmwareUpdater(usb.FwuDevice, firmwareFile, protocolId);
        }

        private IFirmwareUpdater GetOtaDeviceUpdater(OtaUpdatableDevice device, string firmwareFile, FirmwareUpdateProtocolId protocolId)
        {
            // With its own protocol the device asks the factory itself and turns a refusal into
            // its exception.
            if (protocolId == device.FirmwareUpdateProtocolId) return device.GetFirmwareUpdater(firmwareFile);
            // Any other protocol bypasses the device and asks the factory for an over-the-air
            // updater built from the parent device, the child device, the firmware file and the
            // requested protocol.
            return firmwareUpdaterFactory.GetOverTheAirFirmwareUpdater(device.ParentDevice, firmwareFile, device.ChildDevice, protocolId);
        }

        private IFirmwareUpdater GetRecoverDeviceUpdater(RecoverDevice recover, string firmwareFile, FirmwareUpdateProtocolId protocolId)
        {
            return firmwareUpdaterFactory.GetFirmwareUpdater(recover.Device, firmwareFile, protocolId);
        }
    }
}
