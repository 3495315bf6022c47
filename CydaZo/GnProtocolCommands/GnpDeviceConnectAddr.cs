/*
 * Sends one command packet carrying a device address to a GN protocol destination and blocks until
 * the reply arrives, which is then discarded.
 */
using CytaDor.DeviceApis.GnProtocol;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpDeviceConnectAddr
    {
        public static void Write(IGnProtocol gnProtocol, byte gnpDestinationAddress, byte[] btAddress, byte flags)
        {
            GnpPacket requestPacket = new GnpPacket()
            {
                DestinationAddress = gnpDestinationAddress,
                Type = GnpPacket.PacketType.Command,
                Command = 13,
                Data = new byte[8]
            };

            // Data has eight bytes: a fixed byte, then the flags, then btAddress from index 2. A
            // btAddress longer than six bytes makes Array.Copy throw.
            requestPacket.Data[0] = 36;
            requestPacket.Data[1] = flags;
            System.Array.Copy(btAddress, 0, requestPacket.Data, 2, btAddress.Length);

            gnProtocol.SendGnProtocolPacketAndWaitForResponse(requestPacket);
        }
    }
}
