/*
 * Defines device management exceptions; NoMatchingDeviceException falls back to a fixed message
 * when no custom one is given.
 */
using System;

namespace CydaZo.Devices
{
    public class DeviceManagementException : Exception
    {
        public DeviceManagementException(string message) : base(message)
        {
        }
    }

    public class NoMatchingDeviceException : Exception
    {

        public NoMatchingDeviceException() : base($"No matching device attached") { }

        public NoMatchingDeviceException(string message) : base(message)
        {
        }
    }
}
