using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// Among all options tagged with the same set name, at least one must be given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequireSetAttribute : Attribute
    {
        public RequireSetAttribute(string set)
        {
            Set = set;
        }

        public string Set { get; }
    }
}
