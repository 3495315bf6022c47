using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Tests
{
    /// <summary>
    /// A group of optional logging options.
    /// </summary>
    public class LogGroup
    {
        [Switch("l", "log", Description = "Create a log file")]
        public bool CreateLogFile { get; set; }

        [Parameter("loglocation")]
        public string LogLocation { get; set; }
    }
}
