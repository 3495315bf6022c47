/*
 * Bundles entries of one physical device under a shared serial number. Most identity members
 * answer from the first entry. Busy state, name and equality look at all entries. The entry list
 * is copied at construction, so later changes to the source do not affect the group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Several entries of one physical device, all sharing its serial number, e.g. a headset
    /// attached by USB and also paired to a dongle. The group answers as its first entry.
    /// </summary>
    public class DeviceGroup : MatchingDevice, IEnumerable<MatchingDevice>
    {
        private readonly List<MatchingDevice> devices;

        public DeviceGroup(SerialNumber serialNumber, IEnumerable<MatchingDevice> devices)
        {
            SerialNumber = serialNumber;
            this.devices = devices.ToList();
        }

        /// <summary>
        /// Any member that reads First throws on an empty group, so a group must have at least one
        /// entry.
        /// </summary>
        private MatchingDevice First => devices[0];

        /// <summary>
        /// One busy entry makes the whole group busy.
        /// </summary>
        public override bool IsBusy => devices.Any(d => d.IsBusy);
        public override SerialNumber SerialNumber { get; }
        /// <summary>
        /// First non-null name in entry order; null when every entry has no name.
        /// </summary>
        public override string Name => devices.Select(d => d.Name).FirstOrDefault(n => n != null);
        public override VendorId VendorId => First.VendorId;
        public override ProductId ProductId => First.ProductId;
        public override DeviceInstanceId DeviceInstanceId => First.DeviceInstanceId;
        public override ProductId DfuProductId => First.DfuProductId;
        public override FirmwareVersion FirmwareVersion => First.FirmwareVersion;
        public override IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds => First.FirmwareUpdateProtocolIds;

        /// <summary>
        /// True when any entry equals the other device. For example, a device equal only to the
        /// second entry still matches the group.
        /// </summary>
        public override bool Equals(MatchingDevice other) => devices.Any(d => d.Equals(other));

        /// <summary>
        /// Updates always go through the first entry, whatever the other entries are.
        /// </summary>
        internal override IUpdateableDevice GetUpdatableDevice() => First.GetUpdatableDevice();

        public IEnumerator<MatchingDevice> GetEnumerator() => devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
