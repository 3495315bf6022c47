/*
 * Finds either the single device or every device that matches a given device query.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Devices.Matching
{
    public interface IDeviceMatcher
    {
        MatchingDevice GetMatchingDevice(DeviceQuery query);
        IEnumerable<MatchingDevice> GetAllMatchingDevices(DeviceQuery query);
    }
}
