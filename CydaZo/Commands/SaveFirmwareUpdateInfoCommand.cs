/*
 * Registers a device firmware-update info file named on the command line and reports which devices
 * it describes. Invoke first parses the file, then hands the same path to the store, then prints a
 * count and one line per device. Any exception from these steps, whether from parsing or storing,
 * is reported as an unreadable file, logged as a warning and returns DeviceInfoXmlFileSyntaxError.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Devices;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.Configuration;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("Add device firmware update info")]
    public class SaveFirmwareUpdateInfoCommand : Command<ExitCode, SaveDeviceFirmwareUpdateInfoCommandSettings>
    {
        private readonly ILogger logger;
        private readonly IDeviceInfoParser deviceInfoParser;
        private readonly IDeviceInfoStore deviceInfoStore;

        public SaveFirmwareUpdateInfoCommand(ILogger logger, 
            IDeviceInfoParser deviceInfoParser,
            IDeviceInfoStore deviceInfoStore)
        {
            this.logger = logger;
            this.deviceInfoParser = deviceInfoParser;
            this.deviceInfoStore = deviceInfoStore;
        }

        public override ExitCode Invoke(SaveDeviceFirmwareUpdateInfoCommandSettings settings)
        {
            try
            {
                // Parsing comes before the store call, so a file that fails to parse throws here
                // and is never added.
                var info = deviceInfoParser.LoadFrom(new[] { settings.DeviceInfoXmlFilename });
                deviceInfoStore.AddDeviceFwuInfoFile(settings.DeviceInfoXmlFilename);

                StringBuilder messageBuilder = new StringBuilder();

                // info is enumerated once for Count and again in the loop below.
                messageBuilder.AppendLine($"Added device firmware update info for {info.Count()} devices:");

                foreach (var device in info)
                {
                    messageBuilder.AppendLine($" - {device.Name}");
                }

                Console.WriteLine(messageBuilder.ToString());
            }
            catch (Exception exception)
            {
                Console.WriteLine("Could not parse the specified device firmware update info file:");
                Console.WriteLine(settings.DeviceInfoXmlFilename);
                Console.WriteLine("Please check that the format of the file is correct.");

                logger.LogWarning(exception, "Could not parse the specified device firmware update info file");

                return ExitCode.DeviceInfoXmlFileSyntaxError;
            }

            return ExitCode.Success;
        }
    }

    public class SaveDeviceFirmwareUpdateInfoCommandSettings : ILogConfiguration
    {
        [Parameter("addupdateinfo", Description = "Add device firmware update info.")]
        [Required]
        public string DeviceInfoXmlFilename { get; set; } = null!;

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; } = null!;
    }
}
