// Stand-in for USB hot-plug notification by the operating system: creates scanners over the
// simulated devices.
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;

namespace Stubs.Devices
{
    /// <summary>
    /// Creates scanners that follow the simulated devices of one vendor.
    /// </summary>
    public class SimulatedUsbDeviceScannerFactory : IUsbDeviceScannerFactory
    {
        public IUsbDeviceScanner CreateScannerFor(VendorId vendorId)
        {
            return new SimulatedUsbDeviceScanner(vendorId);
        }
    }
}
