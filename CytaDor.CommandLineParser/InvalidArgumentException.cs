namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// An unknown option, a value that follows no option, or a value that does not parse.
    /// </summary>
    public class InvalidArgumentException : CommandLineException
    {
        public InvalidArgumentException(string message) : base(message)
        {
        }
    }
}
