using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    /// <summary>
    /// Creates firmware update devices from attached devices and the catalogue.
    /// </summary>
    public interface IFwuDeviceFactory
    {
        /// <summary>
        /// True when the catalogue knows the ids in normal mode or in firmware update mode; the out
        /// values say which.
        /// </summary>
        bool IsKnownDevice(VendorId vendorId, ProductId productId, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch, IDeviceFwuInfoRepository deviceFwuInfo);

        /// <summary>
        /// Opens the device; null when no catalogue entry fits it.
        /// </summary>
        FwuDevice CreateFwuDevice(UsbHidDeviceInfo hidDeviceInfo, IDeviceFwuInfoRepository deviceFwuInfo);

        /// <summary>
        /// A device in firmware update mode; null when the catalogue has no entry with these
        /// update-mode ids.
        /// </summary>
        RecoverableDevice CreateRecoverableDevice(VendorId vendorId, ProductId productId, IDeviceFwuInfoRepository deviceFwuInfo);

        /// <summary>
        /// A headset paired to a device, by its update-mode ids; null when the catalogue has none.
        /// </summary>
        FwuOtaDevice CreateOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, IDeviceFwuInfoRepository deviceFwuInfo, Address targetGnpAddress);
    }
}
