/*
 * Prints a table of the supported devices that are currently attached, or a one-line notice when
 * there are none. Invoke gets devices from the injected repository through a private iterator,
 * which flattens device groups into one row per child. It then passes the rows and a column layout
 * to the table printer. Any exception from fetching or printing is caught, shown on the console as
 * a generic message, logged in full and turned into an exit code. The settings class declares this
 * command's switch, logging group and DeviceInfo.xml path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;
using CydaZo.Devices.Matching;
using CydaZo.View;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("List Attached Supported Devices",
        Description = "Get a list of all USB devices attached to the system.")]
    public class ListAttachedDevicesCommand : Command<ExitCode, AttachedDeviceListSettings>
    {
        private readonly IMatchingDeviceRepository deviceRepository;
        private readonly ILogger logger;

        public ListAttachedDevicesCommand(ILogger logger, IMatchingDeviceRepository deviceRepository)
        {
            this.deviceRepository = deviceRepository;
            this.logger = logger;
        }

        /// <summary>
        /// An unexpected error is printed and logged, and returns UnknownError.
        /// </summary>
        public override ExitCode Invoke(AttachedDeviceListSettings settings)
        {
            try
            {
                // Each entry pairs a column header with a selector. X4 pads to four upper-case hex
                // digits, so an ID of 1234 prints as 04D2.
                ColumnConfiguration<PrintableDevice> columnConfiguration =
                    new ColumnConfiguration<PrintableDevice>
                    {
                        {"Name", d => d.Name},
                        {"VID (hex)", d => d.Vid.ToString("X4")},
                        {"PID (hex)", d => d.Pid.ToString("X4")},
                        {"Device Instance Id", d => d.DeviceInstanceId},
                        {"FW", d => d.FirmwareVersion}
                    };

                // ToList runs the lazy iterator once inside the try, so repository errors reach
                // the catch. The count check and the table then use the same snapshot.
                var devices = ListAttachedDevices().ToList();

                if (devices.Count == 0)
                {
                    Console.WriteLine("No supported devices attached");
                }
                else
                {
                    TablePrinter tablePrinter = new TablePrinter();

                    Console.WriteLine(tablePrinter.PrintTable(devices, columnConfiguration));
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("An unexpected error occurred");

                logger.LogError(exception, "An unexpected error occurred: " + exception.Message);
                return ExitCode.UnknownError;
            }

            return ExitCode.Success;
        }

        /// <summary>
        /// Each member of a group becomes its own row, and every row takes the first child's name.
        /// A group with children A and B gives two rows both named A; an empty group gives no rows.
        /// </summary>
        private IEnumerable<PrintableDevice> ListAttachedDevices()
        {
            foreach (MatchingDevice matchingDevice in deviceRepository.GetAvailableDevices())
            {
                if (matchingDevice is DeviceGroup deviceGroup)
                {
                    string? name = null;

                    foreach (MatchingDevice childDevice in deviceGroup)
                    {
                        // ??= assigns only while name is still null, so later children keep the
                        // first child's name.
                        name ??= childDevice.Name;

                        yield return new PrintableDevice(name,
                            childDevice.VendorId,
                            childDevice.ProductId,
                            childDevice.DeviceInstanceId,
                            childDevice.FirmwareVersion);
                    }
                }
                else
                {
                    yield return new PrintableDevice(matchingDevice);
                }
            }
        }
    }

    public class AttachedDeviceListSettings : ILogConfiguration, IDeviceInfoConfiguration
    {
        [Switch("listattacheddevices", "attached")]
        [Required]
        public bool ListAttachedDevices { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; } = null!;

        /// <summary>
        /// When the assembly directory is unknown, the empty string makes Path.Combine return the
        /// bare file name, which resolves against the working directory.
        /// </summary>
        [Parameter("x", Description = "List the attached devices that match an entry in the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
