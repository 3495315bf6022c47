/*
 * Supplies a read-only list of the MatchingDevice entries currently available.
 */
using System.Collections.Generic;

namespace CydaZo.Devices.Matching
{
    public interface IMatchingDeviceRepository
    {
        IReadOnlyList<MatchingDevice> GetAvailableDevices();
    }
}
