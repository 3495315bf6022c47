/*
 * Abstract view of an attached device, used by the matchers, device groups and listings, with one
 * internal entry point to its updater.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// An attached device as the matchers and the listings see it.
    /// </summary>
    public abstract class MatchingDevice
    {
        public abstract bool IsBusy { get; }
        public abstract SerialNumber SerialNumber { get; }
        public abstract string Name { get; }
        public abstract VendorId VendorId { get; }
        public abstract ProductId ProductId { get; }
        public abstract DeviceInstanceId DeviceInstanceId { get; }
        public abstract ProductId DfuProductId { get; }
        public abstract FirmwareVersion FirmwareVersion { get; }
        public abstract IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds { get; }

        /// <summary>
        /// An overload taking MatchingDevice, not an override of object.Equals, so default equality
        /// in collections does not use it.
        /// </summary>
        public abstract bool Equals(MatchingDevice other);

        /// <summary>
        /// Internal: only this assembly can obtain the updatable device.
        /// </summary>
        internal abstract IUpdateableDevice GetUpdatableDevice();
    }
}
