// Stand-in for the logging library's Logger (Microsoft.Practices.EnterpriseLibrary.Logging),
// which NuGet does not serve. Only Logger.Write(object), the one member the plug-in calls.
using System;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Writes each entry with a time stamp to the file named by the LOG_FILE environment variable,
    /// or to standard error when it is not set.
    /// </summary>
    public static class Logger
    {
        private static readonly object sync = new object();

        public static void Write(object message)
        {
            var line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            var path = Environment.GetEnvironmentVariable("LOG_FILE");
            lock (sync)
            {
                if (string.IsNullOrEmpty(path))
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
        }
    }
}
