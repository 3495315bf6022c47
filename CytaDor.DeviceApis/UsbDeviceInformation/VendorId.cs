/*
 * Wraps an integer USB vendor id in a sealed type whose equality and hash depend only on the
 * value, so lookups against the static constants work for ids created elsewhere.
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A USB vendor id; two instances with the same value are equal.
    /// </summary>
    public sealed class VendorId : IEquatable<VendorId>
    {
        public static readonly VendorId Fenlario = new VendorId(0x0B0E);
        public static readonly VendorId AltiaSystems = new VendorId(0x2B93);

        public VendorId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Returns false for null, so Equals(object) also returns false for null or for any object
        /// that is not a VendorId, because the as cast yields null.
        /// </summary>
        public bool Equals(VendorId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as VendorId);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();

        public static bool operator ==(VendorId left, VendorId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(VendorId left, VendorId right) => !(left == right);
    }
}
