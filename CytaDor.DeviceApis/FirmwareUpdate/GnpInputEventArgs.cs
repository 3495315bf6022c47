using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// An event packet from the device: its command and data.
    /// </summary>
    public class GnpInputEventArgs : EventArgs
    {
        public byte Command { get; set; }

        public byte[] Data { get; set; }
    }
}
