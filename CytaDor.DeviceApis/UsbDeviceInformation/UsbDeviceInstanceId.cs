/*
 * Builds a device's instance id text from its vendor id, product id and serial number. Equality
 * and hashing in DeviceInstanceId rest on this text.
 */
using System.Globalization;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// The instance id of a USB device, written USB\VID_xxxx&amp;PID_xxxx\serial.
    /// </summary>
    public class UsbDeviceInstanceId : DeviceInstanceId
    {
        public UsbDeviceInstanceId(VendorId vendorId, ProductId productId, SerialNumber serialNumber)
            : base(serialNumber)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public override string ToString()
        {
            // The ids are written as four uppercase hex digits under the invariant culture, so
            // vendor 0x1a2b and product 0x24 give USB\VID_1A2B&PID_0024\ followed by the serial.
            return string.Format(CultureInfo.InvariantCulture, "USB\\VID_{0:X4}&PID_{1:X4}\\{2}", VendorId.Value, ProductId.Value, SerialNumber.Value);
        }
    }
}
