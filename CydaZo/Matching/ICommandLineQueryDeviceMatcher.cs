/*
 * Finds one matching device or all matching devices without taking a query argument.
 */
using System.Collections.Generic;
using CydaZo.Devices.Matching;

namespace CydaZo.Matching;

public interface ICommandLineQueryDeviceMatcher
{
    MatchingDevice GetMatchingDevice();
    IEnumerable<MatchingDevice> GetAllMatchingDevices();
}
