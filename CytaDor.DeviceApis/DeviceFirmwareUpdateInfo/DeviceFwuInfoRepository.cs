/*
 * Holds catalogue devices in a list and merges two repositories, so that entries of the second
 * replace the first's entries with the same vendor and product id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// A list of catalogue devices in file order.
    /// </summary>
    public class DeviceFwuInfoRepository : IDeviceFwuInfoRepository
    {
        private readonly List<Device> devices;

        public DeviceFwuInfoRepository(IEnumerable<Device> devices)
        {
            // The sequence is copied into a list at once, so the lazy query MergeWith passes in is
            // evaluated here.
            this.devices = devices.ToList();
        }

        public IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other)
        {
            // Own entries come first in their order, then all entries of other. Duplicates within
            // other are all kept.
            var replaced = devices.Where(d => !other.Any(o => o.VendorId == d.VendorId && o.ProductId == d.ProductId));
            return new DeviceFwuInfoRepository(replaced.Concat(other));
        }

        public IEnumerator<Device> GetEnumerator() => devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
