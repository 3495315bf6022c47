namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A device as USB enumeration reports it.
    /// </summary>
    public interface IUsbDevice
    {
        VendorId VendorId { get; }

        ProductId ProductId { get; }
    }
}
