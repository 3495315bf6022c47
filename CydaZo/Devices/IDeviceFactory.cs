/*
 * Declares how device adapters are built: firmware-update adapters from a product id or HID device
 * info, recoverable devices from USB info or for one fixed model, and a check that classifies a
 * USB device.
 */
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;

namespace CydaZo.Devices
{
    public interface IDeviceFactory
    {
        FwuOtaDevice CreateOtaDevice(int headsetFwuModePid);
        RecoverableDevice CreateRecoverableDevice(IUsbDevice deviceInfo);
        RecoverableDevice CreateFenlarioMotionOffice();
        /// <summary>
        /// Besides the result, reports through two out flags whether the normal-mode and
        /// firmware-update-mode vendor and product ids matched.
        /// </summary>
        bool IsKnownDevice(IUsbDevice deviceInfo, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch);
        FwuDevice CreateFwuDevice(UsbHidDeviceInfo deviceInfo);
    }
}
