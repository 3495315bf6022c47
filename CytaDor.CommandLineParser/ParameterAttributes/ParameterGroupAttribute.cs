using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// The property's type is a settings class whose own options are parsed too. The parser always
    /// creates the group object, even when none of its options is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterGroupAttribute : Attribute
    {
        /// <summary>
        /// The heading of the group in the help text.
        /// </summary>
        public string Description { get; set; }
    }
}
