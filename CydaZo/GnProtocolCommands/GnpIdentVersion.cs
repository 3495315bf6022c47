/*
 * Reads a device's version text over the GN protocol with an IDENT VERSION read packet and decodes
 * it as padded ASCII.
 */
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.DataTypes;

namespace CydaZo.GnProtocolCommands
{
    public static class GnpIdentVersion
    {
        public static string Read(IGnProtocol gnProtocol, Address gnDestinationAddress)
        {
            var gnpPacket = GnpPacket.CreateReadPacket(IDENTSubcommand.VERSION, gnDestinationAddress);
            var responsePacket = gnProtocol.SendGnProtocolPacketAndWaitForResponse(gnpPacket);

            // No null termination (use payload or firmware padding)
            if (responsePacket.Data != null && responsePacket.Data.Length > 2)
            {
                return AsciiString.From(responsePacket.Data, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value;
            }

            return string.Empty;
        }
    }
}
