using System.IO.Hashing;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// The checksum a device verifies a transferred image against.
    /// </summary>
    public static class ChecksumCalculator
    {
        /// <summary>
        /// The CRC-32 (IEEE 802.3) of the data.
        /// </summary>
        public static long CalculateCrc(byte[] data)
        {
            return Crc32.HashToUInt32(data);
        }
    }
}
