/*
 * Holds the serial number of one device, set at construction and never changed.
 */
namespace CydaZo.Devices
{
    public class PanaCastDevice
    {
        public CytaDor.DeviceApis.UsbDeviceInformation.SerialNumber SerialNumber { get; }

        public PanaCastDevice(CytaDor.DeviceApis.UsbDeviceInformation.SerialNumber serialNumber)
        {
            SerialNumber = serialNumber;
        }
    }
}
