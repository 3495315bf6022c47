/*
 * Wraps an integer USB product id in a sealed type that compares by value, so an id built
 * separately matches the predefined static instances.
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A USB product id; two instances with the same value are equal.
    /// </summary>
    public sealed class ProductId : IEquatable<ProductId>
    {
        public static readonly ProductId MotionOffice = new ProductId(0x2301);
        public static readonly ProductId MotionOfficeMs = new ProductId(0x2302);

        public ProductId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(ProductId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as ProductId);

        /// <summary>
        /// The hash is the value itself, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();

        /// <summary>
        /// Two nulls are equal, a null against an instance is unequal, and no method is ever called
        /// on null.
        /// </summary>
        public static bool operator ==(ProductId left, ProductId right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ProductId left, ProductId right) => !(left == right);
    }
}
