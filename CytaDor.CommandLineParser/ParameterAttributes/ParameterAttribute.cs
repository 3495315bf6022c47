using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// Marks a property as a parameter: the argument after its name is its value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(params string[] names)
        {
            Names = names;
        }

        /// <summary>
        /// The names the parameter answers to, without the leading "-"; matched case-insensitively.
        /// </summary>
        public string[] Names { get; }

        public string Description { get; set; }
    }
}
