/*
 * Prints the names of attached devices that match the identification options, or a notice when
 * none match. Invoke passes nothing from its settings to the matcher, whose methods take no
 * arguments. A matching exception prints its message and becomes ConflictingDeviceIds. Any other
 * exception is logged and becomes UnknownError.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CydaZo.Configuration;
using CydaZo.Devices.Matching;
using CydaZo.Helpers;
using CydaZo.Matching;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("List Matching Devices")]
    public class MatchDevicesCommand : Command<ExitCode, DeviceMatchSettings>
    {
        private readonly ILogger logger;
        private readonly ICommandLineQueryDeviceMatcher matcher;

        public MatchDevicesCommand(ILogger logger,
            ICommandLineQueryDeviceMatcher matcher)
        {
            this.logger = logger;
            this.matcher = matcher;
        }

        /// <summary>
        /// A matching error prints its message and returns ConflictingDeviceIds; any other error is
        /// also logged and returns UnknownError.
        /// </summary>
        public override ExitCode Invoke(DeviceMatchSettings settings)
        {
            try
            {
                // ToList materializes the results inside the try, so errors raised while matching
                // reach the catches below. The list is then tested for emptiness and printed.
                var matchingDevices = matcher.GetAllMatchingDevices().ToList();

                if (!matchingDevices.Any())
                {
                    Console.WriteLine("No matching devices found");
                }

                foreach (var device in matchingDevices)
                {
                    Console.WriteLine($" - {device.Name}");
                }
            }
            catch (DeviceMatchingException exception)
            {
                // This catch must stay above the general one, because C# rejects a specific catch
                // that follows a catch of Exception. Matching errors are shown but not logged.
                Console.WriteLine($"Error: {exception.Message}");
                return ExitCode.ConflictingDeviceIds;
            }
            catch (Exception exception)
            {
                Console.WriteLine("An unexpected error occurred");

                logger.LogError(exception, "An unexpected error occurred: " + exception.Message);
                return ExitCode.UnknownError;
            }

            return ExitCode.Success;
        }
    }

    /// <summary>
    /// Combines device identification, logging and DeviceInfo.xml path options, matching the three
    /// configuration interfaces it implements.
    /// </summary>
    public class DeviceMatchSettings : ILogConfiguration, IDeviceInfoConfiguration, IDeviceMatchConfiguration
    {
        [Switch("match")]
        [Required]
        public bool ListDevices { get; set; }

        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; } = null!;

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; } = null!;

        [Parameter("x", Description = "Include the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
