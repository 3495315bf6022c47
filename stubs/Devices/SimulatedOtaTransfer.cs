// Stand-in for the flash of a device taking an over the air update: what it has received of the
// partition being written, and the image it holds to run.
namespace Stubs.Devices
{
    /// <summary>
    /// Kept in the node's data while an over the air update runs: the CRC, chunk count and preload
    /// window announced for the partition, the chunks received, and the last verified partition
    /// that reads as a firmware image.
    /// </summary>
    public class SimulatedOtaTransfer
    {
        public uint Crc { get; set; }

        public int Chunks { get; set; }

        public int PreloadCount { get; set; }

        public int ChunksReceived { get; set; }

        public byte[] Received { get; set; }

        public byte[] Image { get; set; }
    }
}
