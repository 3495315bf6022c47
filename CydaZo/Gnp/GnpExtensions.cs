/*
 * Extension helpers that read IDENT fields over GN protocol. One reads the firmware version from
 * an IGnProtocol, decodes it as ASCII and parses it into a FirmwareVersion. The other reads the
 * name from an FwuDevice and decodes it as UTF-8. Both apply the same padding rule, and neither
 * catches transport or parse errors, so these reach the caller.
 */
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.DataTypes;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Gnp
{
    static class GnpExtensions
    {
        public static FirmwareVersion GetFirmwareVersion(this IGnProtocol gnp, Address address)
        {
            var responsePacket = gnp.SendGnProtocolPacketAndWaitForResponse(GnpPacket.CreateReadPacket(IDENTSubcommand.VERSION, address));
            var versionString = AsciiString.From(responsePacket.Data, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value;
            return FirmwareVersion.Parse(versionString);
        }

        public static string GetGnpName(this FwuDevice device, Address address)
        {
            return Utf8String.From(device.SendGnpReadPacket(address, IDENTSubcommand.NAME), StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value;
        }
    }
}
