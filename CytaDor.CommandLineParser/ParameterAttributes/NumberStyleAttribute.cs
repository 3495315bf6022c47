using System;
using System.Globalization;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// How an int value is parsed. With HexNumber an optional "0x" prefix is accepted.
    /// Without this attribute ints parse as NumberStyles.Integer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NumberStyleAttribute : Attribute
    {
        public NumberStyleAttribute(NumberStyles style)
        {
            Style = style;
        }

        public NumberStyles Style { get; }
    }
}
