/*
 * Implements the command that empties the device info store of added firmware update info and
 * reports how many files were deleted.
 */
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Devices;
using System;

namespace CydaZo.Commands
{
    [CommandInfo("Remove all added device firmware update info.")]
    public class ClearDeviceFirmwareUpdateInfoCommand : Command<ExitCode,ClearDeviceFirmwareUpdateInfoCommandSettings>
    {
        private readonly IDeviceInfoStore deviceInfoStore;

        public ClearDeviceFirmwareUpdateInfoCommand(IDeviceInfoStore deviceInfoStore)
        {
            this.deviceInfoStore = deviceInfoStore;
        }

        public override ExitCode Invoke(ClearDeviceFirmwareUpdateInfoCommandSettings settings)
        {
            // Console.Write adds no newline, and the command returns Success whatever the count,
            // including zero.
            var result = deviceInfoStore.Clear();
            Console.Write($"Removed {result.DeletedFiles} device firmware update info files.");
            return ExitCode.Success;
        }
    }
}
