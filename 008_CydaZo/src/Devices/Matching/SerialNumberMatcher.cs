using System;

namespace CydaZo.Devices.Matching
{
    /// <summary>
    /// Matches the device with the given electronic serial number, ignoring case.
    /// </summary>
    public class SerialNumberMatcher : Matcher
    {
        private readonly string serialNumber;

        public SerialNumberMatcher(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public override bool Matches(MatchingDevice device)
        {
            return string.Equals(device.SerialNumber?.Value, serialNumber, StringComparison.OrdinalIgnoreCase);
        }
    }
}
