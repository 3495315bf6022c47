namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// A required option, an option of a required set, or a parameter's value is missing.
    /// </summary>
    public class MissingArgumentException : CommandLineException
    {
        public MissingArgumentException(string message) : base(message)
        {
        }
    }
}
