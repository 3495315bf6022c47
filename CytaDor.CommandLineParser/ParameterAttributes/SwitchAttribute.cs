using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// Marks a bool property as a switch: it takes no value and sets the property to true when given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SwitchAttribute : Attribute
    {
        public SwitchAttribute(params string[] names)
        {
            Names = names;
        }

        /// <summary>
        /// The names the switch answers to, without the leading "-"; matched case-insensitively.
        /// </summary>
        public string[] Names { get; }

        public string Description { get; set; }
    }
}
