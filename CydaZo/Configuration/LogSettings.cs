/*
 * Declares the logging options, along with the default log folder and file name.
 */
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CydaZo.Configuration
{
    public class LogSettings
    {
        /// <summary>
        /// Shares the per-user data folder from AppSettings.
        /// </summary>
        public static readonly string DefaultLogLocation = AppSettings.UserDataPath;
        public static readonly string DefaultLogName = "logfile.txt";

        [Switch(new[] { "l", "log" }, Description = "Create log file in the directory specified by the 'loglocation' parameter or default to %LOCALAPPDATA%\\Fenlario")]
        public bool CreateLogFile { get; set; }

        [Parameter("logname", Description = "Specify the log filename. Default name is 'logfile.txt'")]
        public string LogFilename { get; set; }

        [Parameter("loglocation", Description = "Specify a directory for log files. Default location is %LOCALAPPDATA%\\Fenlario")]
        public string LogLocation { get; set; }

        /// <summary>
        /// True only when neither a location nor a file name was given; for example, passing only
        /// logname makes it false even though the location stays the default.
        /// </summary>
        public bool DefaultLocation => string.IsNullOrEmpty(LogLocation) && string.IsNullOrEmpty(LogFilename);
    }
}
