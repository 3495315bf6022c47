namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A vendor id with a product id. CydaZo imports it with using static and uses no member.
    /// </summary>
    public sealed class VidPidPair
    {
        public VidPidPair(VendorId vendorId, ProductId productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }
    }
}
