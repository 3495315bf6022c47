using System;

namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Sends GN protocol packets to a device.
    /// </summary>
    public interface IGnProtocol : IDisposable
    {
        /// <summary>
        /// Sends a request or command and returns the device's response; a NACK throws
        /// GnpNackException.
        /// </summary>
        GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet);

        /// <summary>
        /// Sends a packet without waiting for an answer (events).
        /// </summary>
        void SendGnProtocolPacket(GnpPacket packet);

        event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;
    }
}
