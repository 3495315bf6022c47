using System.Collections.Generic;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// The devices known from one or more device firmware update info files.
    /// </summary>
    public interface IDeviceFwuInfoRepository : IEnumerable<Device>
    {
        /// <summary>
        /// Returns a repository holding both sets; an entry of <paramref name="other"/> replaces
        /// the entry with the same vendor and product id.
        /// </summary>
        IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other);
    }
}
