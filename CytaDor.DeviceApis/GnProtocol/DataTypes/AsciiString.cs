/*
 * Turns packet data into ASCII text. StringLength.Of drops the trailing zero bytes, and only the
 * bytes before that point are decoded, so padding never reaches Value.
 */
using System.Text;

namespace CytaDor.DeviceApis.GnProtocol.DataTypes
{
    /// <summary>
    /// An ASCII string read from packet data.
    /// </summary>
    public sealed class AsciiString
    {
        private AsciiString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static AsciiString From(PacketData data, StringProperties properties)
        {
            // For data 41 42 00 00 the length is 2, so Value is "AB".
            return new AsciiString(Encoding.ASCII.GetString(data, 0, StringLength.Of(data, properties)));
        }
    }
}
