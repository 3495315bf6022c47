/*
 * Prints every entry from the device firmware-update info repository as a table of name, product
 * ID in hex and decimal, and update protocol ID. There is no error handling here, so exceptions
 * from the repository or the printer propagate to the caller. Otherwise Invoke always returns
 * Success.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.View;

namespace CydaZo.Commands
{
    [CommandInfo("List Supported Devices")]
    public class ListDevicesCommand : Command<ExitCode, DeviceListSettings>
    {
        private readonly IDeviceFwuInfoRepository deviceInfo;

        public ListDevicesCommand(IDeviceFwuInfoRepository deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public override ExitCode Invoke(DeviceListSettings settings)
        {
            // The hex column formats the wrapped ProductId.Value with X4, so 1234 prints as 04D2.
            // The decimal column passes the ProductId object itself to the printer.
            ColumnConfiguration<Device> columnConfiguration =
                new ColumnConfiguration<Device>
                {
                    {"Name", d => d.Name },
                    {"PID (hex)", d => d.ProductId.Value.ToString("X4")},
                    {"PID (dec)", d => d.ProductId},
                    {"FWU protocol id", d => d.Protocol.Id}
                };

            TablePrinter tablePrinter = new TablePrinter();

            Console.WriteLine(tablePrinter.PrintTable(deviceInfo.ToArray(), columnConfiguration));

            return ExitCode.Success;
        }
    }

    /// <summary>
    /// Unlike the other settings classes, it implements only IDeviceInfoConfiguration and has no
    /// logging group.
    /// </summary>
    public class DeviceListSettings : IDeviceInfoConfiguration
    {
        [Switch("listdevices")]
        [Required]
        public bool ListDevices { get; set; }

        [Parameter("x", Description = "List the devices in the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
