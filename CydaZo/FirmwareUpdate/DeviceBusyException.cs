/*
 * Internal exception for a device too busy to update, with either a default message or a
 * caller-supplied one.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    class DeviceBusyException : Exception
    {
        public DeviceBusyException() : this("The device is busy and cannot be firmware updated")
        {
        }

        public DeviceBusyException(string message) : base(message)
        {
        }
    }
}
