using System;

namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Carries an event packet the device sent on its own.
    /// </summary>
    public class GnProtocolPacketInputEventArgs : EventArgs
    {
        public GnProtocolPacketInputEventArgs(GnpPacket packet)
        {
            Packet = packet;
        }

        public GnpPacket Packet { get; }
    }
}
