/*
 * Builds firmware-update device objects by handing each request to the injected IFwuDeviceFactory.
 * Every call except CreateFenlarioMotionOffice first calls LoadDefaultDeviceFwuInfo and passes
 * that info along, so each request gets whatever the loader returns at that moment.
 * CreateFenlarioMotionOffice returns a fixed RecoverableDevice without using either collaborator.
 */
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices
{
    public class DeviceFactory : IDeviceFactory
    {
        private readonly IDeviceFwuInfoLoader _fwuInfoLoader;
        private readonly IFwuDeviceFactory _fwuDeviceFactory;

        public DeviceFactory(IDeviceFwuInfoLoader fwuInfoLoader, IFwuDeviceFactory fwuDeviceFactory)
        {
            this._fwuInfoLoader = fwuInfoLoader;
            this._fwuDeviceFactory = fwuDeviceFactory;
        }

        public FwuDevice CreateFwuDevice(UsbHidDeviceInfo deviceInfo)
        {
            return _fwuDeviceFactory.CreateFwuDevice(deviceInfo, _fwuInfoLoader.LoadDefaultDeviceFwuInfo());
        }

        public RecoverableDevice CreateFenlarioMotionOffice()
        {
            return RecoverableDevice.MotionOffice;
        }

        /// <summary>
        /// Vendor id is fixed to Fenlario and the GNP address to HS1; only the product id varies.
        /// For example, 0x1234 becomes new ProductId(0x1234).
        /// </summary>
        public FwuOtaDevice CreateOtaDevice(int headsetFwuModePid)
        {
            return _fwuDeviceFactory.CreateOtaDevice(VendorId.Fenlario, new ProductId(headsetFwuModePid), this._fwuInfoLoader.LoadDefaultDeviceFwuInfo(), CytaDor.DeviceApis.GnProtocol.Address.HS1);
        }

        public RecoverableDevice CreateRecoverableDevice(IUsbDevice deviceInfo)
        {
            return _fwuDeviceFactory.CreateRecoverableDevice(deviceInfo.VendorId, deviceInfo.ProductId, _fwuInfoLoader.LoadDefaultDeviceFwuInfo());
        }

        /// <summary>
        /// Both out flags are filled by the inner factory. They report which of the device's
        /// vendor/product pairs matched: normal mode or firmware-update mode.
        /// </summary>
        public bool IsKnownDevice(IUsbDevice deviceInfo, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch)
        {
            return _fwuDeviceFactory.IsKnownDevice(deviceInfo.VendorId, deviceInfo.ProductId, out normalModeVidPidMatch, out fwUpdateModeVidPidMatch, _fwuInfoLoader.LoadDefaultDeviceFwuInfo());
        }
    }
}
