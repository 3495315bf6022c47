using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Tests
{
    /// <summary>
    /// Settings with a group whose options are all optional.
    /// </summary>
    public class LogOnlySettings
    {
        [Parameter("addinfo")]
        [Required]
        public string File { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogGroup Log { get; set; }
    }
}
