namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// The data bytes of a GN protocol packet. It converts to and from byte[] without copying, so
    /// code written for a byte[] Data keeps working.
    /// </summary>
    public class PacketData
    {
        private readonly byte[] bytes;

        public PacketData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte this[int index]
        {
            get => bytes[index];
            set => bytes[index] = value;
        }

        public int Length => bytes.Length;

        /// <summary>
        /// A copy of the bytes.
        /// </summary>
        public byte[] GetBytes() => (byte[])bytes.Clone();

        public static implicit operator PacketData(byte[] bytes) => bytes == null ? null : new PacketData(bytes);

        public static implicit operator byte[](PacketData data) => data?.bytes;
    }
}
