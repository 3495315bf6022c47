/*
 * Turns packet data into UTF-8 text. StringLength.Of drops the trailing zero bytes before
 * decoding, so the firmware's padding never reaches Value.
 */
using System.Text;

namespace CytaDor.DeviceApis.GnProtocol.DataTypes
{
    /// <summary>
    /// A UTF-8 string read from packet data.
    /// </summary>
    public sealed class Utf8String
    {
        private Utf8String(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static Utf8String From(PacketData data, StringProperties properties)
        {
            // UTF-8 never puts a zero byte inside a multi-byte character, so trimming zeros cannot
            // cut a character in half.
            return new Utf8String(Encoding.UTF8.GetString(data, 0, StringLength.Of(data, properties)));
        }
    }
}
