using System;
using System.Linq;

namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// One GN protocol packet. A packet made by CreateReadPacket or CreateWritePacket carries its
    /// subcommand in SubcommandId, and its response does too, so the response Data holds only the
    /// answer. A packet built by hand carries the subcommand as Data[0], and the device echoes it
    /// as Data[0] of the response.
    /// </summary>
    public class GnpPacket
    {
        /// <summary>
        /// Newer and older names share one value each.
        /// </summary>
        public enum PacketType : byte
        {
            Event = 0,
            GN_EVENT = Event,
            Request = 1,
            GN_GET = Request,
            READ_REQUEST = Request,
            Command = 2,
            GN_SET = Command,
            COMMAND_REQUEST = Command
        }

        public byte DestinationAddress { get; set; }

        public PacketType Type { get; set; }

        public byte Command { get; set; }

        public byte? SubcommandId { get; set; }

        public byte SequenceNumber { get; set; }

        public PacketData Data { get; set; }

        public static GnpPacket CreateReadPacket(Subcommand subcommand, Address address)
        {
            return Create(subcommand, address, PacketType.Request);
        }

        public static GnpPacket CreateWritePacket(Subcommand subcommand, Address address)
        {
            return Create(subcommand, address, PacketType.Command);
        }

        /// <summary>
        /// The bytes after the command that go to the device: the subcommand, if carried apart,
        /// then Data.
        /// </summary>
        public byte[] GetPayload()
        {
            byte[] data = Data ?? Array.Empty<byte>();
            return SubcommandId.HasValue ? new[] { SubcommandId.Value }.Concat(data).ToArray() : data;
        }

        /// <summary>
        /// The response to this packet from the payload the device answered with. When this packet
        /// carries its subcommand apart, the echoed subcommand (byte 0) is taken off the data.
        /// </summary>
        public GnpPacket CreateResponse(byte[] payload)
        {
            var response = new GnpPacket
            {
                DestinationAddress = DestinationAddress,
                Type = Type,
                Command = Command,
                SequenceNumber = SequenceNumber,
                Data = payload
            };

            if (SubcommandId.HasValue && payload.Length > 0)
            {
                response.SubcommandId = payload[0];
                response.Data = payload.Skip(1).ToArray();
            }

            return response;
        }

        private static GnpPacket Create(Subcommand subcommand, Address address, PacketType type)
        {
            return new GnpPacket
            {
                DestinationAddress = (byte)address,
                Type = type,
                Command = subcommand.Command,
                SubcommandId = subcommand.Id,
                Data = Array.Empty<byte>()
            };
        }
    }
}
