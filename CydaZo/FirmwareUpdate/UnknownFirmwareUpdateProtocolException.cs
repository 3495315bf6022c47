using System;

namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Raised when the requested firmware update protocol has no known name or number.
    /// </summary>
    public class UnknownFirmwareUpdateProtocolException : Exception
    {
        public UnknownFirmwareUpdateProtocolException() : base("Error: Unknown firmware update protocol")
        {
        }
    }
}
