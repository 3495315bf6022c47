using System;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    /// <summary>
    /// Keeps the option out of the printed help; it is still parsed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HiddenAttribute : Attribute
    {
    }
}
