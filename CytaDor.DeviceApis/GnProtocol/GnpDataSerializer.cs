using System.Linq;
using CytaDor.DeviceApis.GnProtocol.DataTypes;

namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Reads values out of packet data in the older form.
    /// </summary>
    public static class GnpDataSerializer
    {
        /// <summary>
        /// The ASCII text from <paramref name="offset"/> to the end of the data. With
        /// <paramref name="neverNullTerminated"/> the text ends with the data (trailing padding
        /// dropped); without, it ends at the first zero byte.
        /// </summary>
        public static string DeserializeAsciiString(PacketData data, int offset, bool neverNullTerminated)
        {
            byte[] bytes = data.GetBytes().Skip(offset).ToArray();
            if (!neverNullTerminated)
            {
                bytes = bytes.TakeWhile(b => b != 0).ToArray();
            }

            return AsciiString.From(bytes, StringProperties.UsePackageOrFirmwarePaddingNeverNullTerminated).Value;
        }
    }
}
