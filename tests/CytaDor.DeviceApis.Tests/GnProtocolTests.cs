/*
 * Checks how GnpPacket builds read requests and trims responses, and how AsciiString and
 * Utf8String decode PacketData with trailing padding.
 */
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.GnProtocol.DataTypes;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    public class GnProtocolTests
    {
        [Fact]
        public void ReadPacketSendsItsSubcommandAndItsResponseDataHoldsOnlyTheAnswer()
        {
            // A read of PID at BASE gives command 0x02 and destination 0x01, with the subcommand
            // 0x11 as its only payload byte.
            GnpPacket request = GnpPacket.CreateReadPacket(IDENTSubcommand.PID, Address.BASE);

            GnpPacket response = request.CreateResponse(new byte[] { 0x11, 0x5D, 0x24 });

            Assert.Equal(new byte[] { 0x02, 0x01 }, new[] { request.Command, request.DestinationAddress });
            Assert.Equal(new byte[] { 0x11 }, request.GetPayload());
            // The response bytes begin with the echoed 0x11, which Data drops, leaving only 0x5D
            // and 0x24.
            Assert.Equal(new byte[] { 0x5D, 0x24 }, response.Data.GetBytes());
        }

        [Fact]
        public void PacketBuiltByHandKeepsTheEchoedSubcommandInItsResponseData()
        {
            // Built without CreateReadPacket, this packet's response keeps the echoed subcommand
            // at index 0.
            var request = new GnpPacket { Command = 0x02, Type = GnpPacket.PacketType.GN_GET, Data = new byte[] { 0x13 } };

            GnpPacket response = request.CreateResponse(new byte[] { 0x13, 0x76, 0x09 });

            Assert.Equal(new byte[] { 0x13 }, request.GetPayload());
            // The value sits at indices 1 and 2, low byte first: 0x76 + 256 × 0x09 = 0x0976.
            Assert.Equal(0x0976, response.Data[1] + 256 * response.Data[2]);
        }

        [Fact]
        public void AsciiStringDropsTrailingPaddingButNoInnerZero()
        {
            // The byte array converts implicitly to PacketData.
            PacketData data = new byte[] { (byte)'1', (byte)'.', (byte)'2', 0, (byte)'3', 0, 0 };

            // Both trailing zeros are dropped, but the zero between "2" and "3" stays in the
            // string.
            Assert.Equal("1.2\u00003", AsciiString.From(data, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value);
        }

        [Fact]
        public void Utf8StringDecodesMultiByteCharacters()
        {
            PacketData data = new byte[] { 0x48, 0xC3, 0xB8, 0x72, 0x00 };

            // 0xC3 0xB8 is one two-byte UTF-8 character, U+00F8, and the trailing 0x00 is dropped.
            Assert.Equal("H\u00F8r", Utf8String.From(data, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value);
        }
    }
}
