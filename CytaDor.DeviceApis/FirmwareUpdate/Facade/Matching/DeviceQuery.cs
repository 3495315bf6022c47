using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    /// <summary>
    /// What identifies the device(s) wanted; an identifier left null or empty does not restrict.
    /// </summary>
    public class DeviceQuery
    {
        public string DeviceInstanceId { get; set; }

        public IReadOnlyCollection<int> ProductIds { get; set; }

        public IReadOnlyCollection<int> DfuProductIds { get; set; }

        public string SerialNumber { get; set; }
    }
}
