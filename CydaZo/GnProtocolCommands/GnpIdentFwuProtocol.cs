/*
 * Reads the FWU_PROTOCOL identity field over the GN protocol. It builds a read packet for the
 * given address, sends it, and returns the response payload as a byte array.
 */
using CytaDor.DeviceApis.GnProtocol;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentFwuProtocol
    {
        /// <summary>
        /// Returns the raw response bytes without interpreting them.
        /// </summary>
        public static byte[] Read(IGnProtocol gnProtocol, Address gnDestinationAddress)
        {
            var gnpPacket = GnpPacket.CreateReadPacket(IDENTSubcommand.FWU_PROTOCOL, gnDestinationAddress);
            var responsePacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(gnpPacket);
            return responsePacket.Data.GetBytes();
        }
    }
}
