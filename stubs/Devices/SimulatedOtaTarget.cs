// Stand-in for the over the air update part of a device's firmware (a headset behind its dongle, or
// a USB device that takes its image the same way): the battery level its updater reads, and the
// GN protocol command 0x0F exchange that brings an image into its flash and runs it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Linq;
using CytaDor.DeviceApis.GnProtocol;

namespace Stubs.Devices
{
    /// <summary>
    /// Answers the battery level (command 18, subcommand 2) at a node that supports BATTERY, and the
    /// over the air commands at one that supports OTA: START erases the flash and sends
    /// FLASH_ERASE_DONE; WRITE_CRC announces the CRC-32, the chunk count and the preload window; the
    /// WRITE_BLOCK events carry the chunks, answered by WRITE_BLOCK_PRELOAD after the first chunk and
    /// after each window, and by VERIFY_STATUS (0 when the CRC matches) after the last;
    /// DFU_FROM_SQIF runs the verified image (see SimulatedFirmwareImage), whose version the node then
    /// reports. Without an image, or with one for another product, DFU_FROM_SQIF NACKs.
    /// </summary>
    public static class SimulatedOtaTarget
    {
        public const byte FwuCommand = 0x0F;
        public const byte BatteryCommand = 18;

        private const byte BatteryLevel = 2;
        private const byte Start = 0x17;
        private const byte FlashEraseDone = 0x18;
        private const byte WriteCrc = 0x19;
        private const byte WriteBlock = 0x1A;
        private const byte WriteBlockPreload = 0x1B;
        private const byte VerifyStatus = 0x1C;
        private const byte DfuFromSqif = 0x1D;
        private const byte SoftwareVersion = 0x1E;
        private const byte SelectPartition = 0x2D;

        /// <summary>
        /// The reply payload (the echoed subcommand, for the battery then 0 and the level in
        /// percent), or null for a NACK; the events the node sends back are added to events.
        /// </summary>
        public static byte[] Answer(SimulatedDevice device, SimulatedGnpNode node, byte command, byte[] payload, List<GnpPacket> events, out bool stateChanged)
        {
            stateChanged = false;
            if (command == BatteryCommand)
            {
                bool answers = node.Supports.Contains("BATTERY") && node.BatteryLevel.HasValue && payload.FirstOrDefault() == BatteryLevel;
                return answers ? new byte[] { BatteryLevel, 0, (byte)node.BatteryLevel.Value } : null;
            }

            if (!node.Supports.Contains("OTA") || payload.Length == 0)
            {
                return null;
            }

            SimulatedOtaTransfer transfer = node.Ota;
            switch (payload[0])
            {
                case SelectPartition:
                case SoftwareVersion:
                    return new[] { payload[0] };
                case Start:
                    node.Ota = new SimulatedOtaTransfer { Image = transfer?.Image };
                    events.Add(Event(FlashEraseDone));
                    break;
                case WriteCrc when transfer != null && payload.Length >= 9:
                    transfer.Crc = BinaryPrimitives.ReadUInt32LittleEndian(payload.AsSpan(1));
                    transfer.Chunks = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(5));
                    transfer.PreloadCount = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(7));
                    transfer.ChunksReceived = 0;
                    transfer.Received = Array.Empty<byte>();
                    break;
                case WriteBlock when transfer?.Received != null && payload.Length >= 5 && transfer.ChunksReceived < transfer.Chunks:
                    Receive(transfer, payload.Skip(5).Take(payload[3]).ToArray(), events);
                    break;
                case DfuFromSqif:
                    SimulatedFirmwareImage image = transfer?.Image == null ? null : SimulatedFirmwareImage.From(transfer.Image);
                    if (image == null || image.VendorId != SimulatedDevice.ParseId(device.VendorId)
                        || image.ProductId != SimulatedDevice.ParseId(node.DfuProductId ?? device.DfuProductId))
                    {
                        return null;
                    }

                    if (node.FirmwareVersion != null)
                    {
                        node.FirmwareVersion = image.Version.ToString();
                    }
                    else
                    {
                        device.FirmwareVersion = image.Version.ToString();
                    }

                    node.Ota = null;
                    break;
                default:
                    return null;
            }

            stateChanged = true;
            return new[] { payload[0] };
        }

        private static void Receive(SimulatedOtaTransfer transfer, byte[] chunk, List<GnpPacket> events)
        {
            transfer.Received = transfer.Received.Concat(chunk).ToArray();
            transfer.ChunksReceived++;
            if (transfer.ChunksReceived == 1
                || (transfer.ChunksReceived < transfer.Chunks && transfer.PreloadCount > 0 && (transfer.ChunksReceived - 1) % transfer.PreloadCount == 0))
            {
                events.Add(Event(WriteBlockPreload));
            }

            if (transfer.ChunksReceived == transfer.Chunks)
            {
                bool verified = Crc32.HashToUInt32(transfer.Received) == transfer.Crc;
                if (verified && SimulatedFirmwareImage.From(transfer.Received) != null)
                {
                    transfer.Image = transfer.Received;
                }

                events.Add(Event(VerifyStatus, (byte)(verified ? 0 : 1)));
            }
        }

        private static GnpPacket Event(params byte[] data)
        {
            return new GnpPacket { Type = GnpPacket.PacketType.Event, Command = FwuCommand, Data = data };
        }
    }
}
