/*
 * Describes an opened HID device: its identity, whether it speaks the GN protocol, and its top
 * level collections. Each usage method takes a leading main usage page, which matches
 * ITopLevelCollection.MainUsagePage, followed by the same arguments the collection methods take.
 */
using System;
using System.Collections.ObjectModel;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// An opened USB HID device (implemented by UsbHidDevice).
    /// </summary>
    public interface IUsbHidDevice : IDisposable
    {
        string Name { get; }

        VendorId VendorId { get; }

        ProductId ProductId { get; }

        FirmwareVersion FirmwareVersion { get; }

        /// <summary>
        /// Plain text here, unlike the SerialNumber type that UsbDeviceInfo uses.
        /// </summary>
        string SerialNumber { get; }

        string DeviceInstanceId { get; }

        bool HasGnProtocolSupport { get; }

        bool IsMsLyncCertified { get; }

        ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; }

        /// <summary>
        /// After the main usage page, the arguments are the same as those of
        /// ITopLevelCollection.HasUsage.
        /// </summary>
        bool HasUsage(int mainUsagePage, int usagePage, int usage, UsageType usageType, ReportType reportType);

        void SetHidButtonOutput(int mainUsagePage, int usagePage, int usage, bool value);

        void SetHidValueArrayOutput(int mainUsagePage, int usagePage, int usage, byte[] value);

        bool GetHidButtonFeature(int mainUsagePage, int usagePage, int usage);

        void SetHidButtonFeature(int mainUsagePage, int usagePage, int usage, bool value);
    }
}
