using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Creates scanners that follow the devices of one vendor as they come and go.
    /// </summary>
    public interface IUsbDeviceScannerFactory
    {
        IUsbDeviceScanner CreateScannerFor(VendorId vendorId);
    }
}
