using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.DataTypes;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentId
    {
        /// <summary>
        /// Takes a raw byte address and casts it to Address before sending.
        /// </summary>
        public static string Read(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            var gnpPacket = GnpPacket.CreateReadPacket(IDENTSubcommand.ID, (Address)gnDestinationAddress);
            var responsePacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(gnpPacket);
            // Decodes the ID as ASCII that uses padding rather than a null terminator.
            return AsciiString.From(responsePacket.Data, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value;
        }
    }
}
