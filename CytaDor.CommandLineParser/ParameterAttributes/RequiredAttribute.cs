using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// The option must be given, otherwise parsing fails with a MissingArgumentException.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }
}
