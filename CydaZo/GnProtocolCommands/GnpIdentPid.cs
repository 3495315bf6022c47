/*
 * Reads a device's PID by sending an IDENT PID read to the given address and combining the first
 * two response bytes low byte first, so 0x0E and 0x09 give 0x090E.
 */
using CytaDor.DeviceApis.GnProtocol;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentPid
    {
        public static int Read(IGnProtocol gnProtocol, Address gnDestinationAddress)
        {
            var gnpPacket = GnpPacket.CreateReadPacket(IDENTSubcommand.PID, gnDestinationAddress);
            var responsePacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(gnpPacket);

            return responsePacket.Data[0] + (responsePacket.Data[1] * 256);
        }
    }
}
