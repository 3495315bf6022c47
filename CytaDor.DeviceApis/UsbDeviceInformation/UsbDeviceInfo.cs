/*
 * Holds what enumeration reports for one attached device. Every value is copied from a single
 * UsbDeviceInstanceId, so the ids, serial number and instance id always agree.
 */
namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// An attached USB device: its ids, serial number and instance id.
    /// </summary>
    public class UsbDeviceInfo : IUsbDevice
    {
        public UsbDeviceInfo(UsbDeviceInstanceId instanceId)
        {
            VendorId = instanceId.VendorId;
            ProductId = instanceId.ProductId;
            SerialNumber = instanceId.SerialNumber;
            DeviceInstanceId = instanceId;
        }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public SerialNumber SerialNumber { get; }

        public DeviceInstanceId DeviceInstanceId { get; }

        /// <summary>
        /// Gives the instance id text, which is also the text that DeviceInstanceId equality
        /// compares.
        /// </summary>
        public override string ToString() => DeviceInstanceId.ToString();
    }
}
