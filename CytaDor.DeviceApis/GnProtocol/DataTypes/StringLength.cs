namespace CytaDor.DeviceApis.GnProtocol.DataTypes
{
    /// <summary>
    /// Where a string in packet data ends.
    /// </summary>
    internal static class StringLength
    {
        /// <summary>
        /// For UsePackageOrFirmwarePaddingNeverNullTerminated: the data length less the trailing
        /// zero padding.
        /// </summary>
        public static int Of(PacketData data, StringProperties properties)
        {
            int length = data.Length;
            while (length > 0 && data[length - 1] == 0)
            {
                length--;
            }

            return length;
        }
    }
}
