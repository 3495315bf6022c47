using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// An attached USB HID device with its HID top level collections. It speaks the GN protocol
    /// when one of its collections carries it.
    /// </summary>
    public class UsbHidDeviceInfo : UsbDeviceInfo
    {
        public UsbHidDeviceInfo(UsbDeviceInstanceId instanceId, string name, FirmwareVersion firmwareVersion, IReadOnlyList<UsbHidDeviceInterfaceInfo> topLevelCollections)
            : base(instanceId)
        {
            Name = name;
            FirmwareVersion = firmwareVersion;
            TopLevelCollections = topLevelCollections;
        }

        public string Name { get; }

        /// <summary>
        /// The version from the USB device descriptor.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; }

        public IReadOnlyList<UsbHidDeviceInterfaceInfo> TopLevelCollections { get; }

        public bool IsGnProtocolSupported => TopLevelCollections.Any(collection => collection.IsGnProtocolSupported);
    }
}
