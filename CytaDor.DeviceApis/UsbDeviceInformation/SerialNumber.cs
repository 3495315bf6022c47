using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A device serial number; two instances with the same text are equal (ordinal comparison).
    /// </summary>
    public sealed class SerialNumber : IEquatable<SerialNumber>
    {
        /// <summary>
        /// Stands for a device that has no readable serial number; its text is empty.
        /// </summary>
        public static readonly SerialNumber Invalid = new SerialNumber(string.Empty);

        private SerialNumber(string value)
        {
            Value = value;
        }

        public string Value { get; }

        /// <summary>
        /// Null, empty or white-space text gives <see cref="Invalid"/>.
        /// </summary>
        public static SerialNumber Parse(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? Invalid : new SerialNumber(value);
        }

        public bool Equals(SerialNumber other) => other is not null && string.Equals(other.Value, Value, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as SerialNumber);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(Value);

        public override string ToString() => Value;

        public static bool operator ==(SerialNumber left, SerialNumber right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(SerialNumber left, SerialNumber right) => !(left == right);
    }
}
