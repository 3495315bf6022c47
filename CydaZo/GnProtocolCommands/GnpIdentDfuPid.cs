/*
 * Asks a GN protocol destination for its DFU product ID with an Ident request and returns the
 * number decoded from the reply.
 */
using CytaDor.DeviceApis.GnProtocol;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentDfuPid
    {
        public static int Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            GnpPacket requestPacket = new GnpPacket() { Command = (byte)Gnp.CommandId.Ident, DestinationAddress = gnDestinationAddress, Type = GnpPacket.PacketType.Request, Data = new byte[] { (byte)Gnp.SubcommandId.IdentGetDfuPid } };
            GnpPacket response = gnProtocol.SendGnProtocolPacketAndWaitForResponse(requestPacket);
            // The reply is little-endian, with Data[1] as the low byte and Data[2] as the high
            // byte, so 0x34 and 0x12 give 0x1234.
            return response.Data[1] + 256 * response.Data[2];
        }
    }
}
