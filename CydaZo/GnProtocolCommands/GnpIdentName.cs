/*
 * Sends an Ident request whose data is one zero byte and decodes the device name from the reply as
 * UTF-8.
 */
using CytaDor.DeviceApis.GnProtocol;
using System.Text;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentName
    {
        public static string Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            GnpPacket requestPacket = new GnpPacket() { Command = (byte)Gnp.CommandId.Ident, DestinationAddress = gnDestinationAddress, Type = GnpPacket.PacketType.Request, Data = new byte[1] };
            GnpPacket response = gnProtocol.SendGnProtocolPacketAndWaitForResponse(requestPacket);
            // Data[1] holds the name's byte length and the name starts at Data[2], so a length of
            // 5 decodes bytes 2 to 6.
            return Encoding.UTF8.GetString(response.Data, index: 2, count: response.Data[1]);
        }
    }
}
