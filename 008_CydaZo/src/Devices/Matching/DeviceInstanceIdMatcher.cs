using System;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches the device whose instance id is the given one, ignoring case.
    /// </summary>
    public class DeviceInstanceIdMatcher : Matcher
    {
        private readonly string deviceInstanceId;

        public DeviceInstanceIdMatcher(string deviceInstanceId)
        {
            this.deviceInstanceId = deviceInstanceId;
        }

        public override bool Matches(MatchingDevice device)
        {
            return string.Equals(device.DeviceInstanceId?.ToString(), deviceInstanceId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
