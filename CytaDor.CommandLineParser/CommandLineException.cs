using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Base of the errors the parser reports; the message says what is wrong with which argument.
    /// </summary>
    public class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message)
        {
        }
    }
}
