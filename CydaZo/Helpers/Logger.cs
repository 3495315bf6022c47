/*
 * Turns log settings into a file target for a logger, and does nothing when CreateLogFile is
 * false.
 */
using CydaZo.Configuration;
using System;
using System.IO;


namespace CydaZo.Helpers
{
    public static class Logger
    {
        public static void Configure(ITraceLogger logger, LogSettings configuration)
        {
            if (configuration.CreateLogFile)
            {
                // A null or empty location or file name falls back to the LogSettings defaults.
                // The directory is created when it is missing, so the listener can open the file.
                string logDirectory = string.IsNullOrEmpty(configuration.LogLocation) ? LogSettings.DefaultLogLocation : configuration.LogLocation;

                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }

                string logFilename = Path.Combine(logDirectory, string.IsNullOrEmpty(configuration.LogFilename) ? LogSettings.DefaultLogName : configuration.LogFilename);

                // Any log left by an earlier run is deleted, so each run starts a fresh file.
                if (File.Exists(logFilename))
                {
                    File.Delete(logFilename);
                }

                // This call comes after the delete, so the listener starts on an empty file.
                logger.SetTarget(logFilename);
            }
        }
    }
}
