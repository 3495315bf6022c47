/*
 * Runs a firmware upgrade on one device and returns the resulting exit code.
 */
using CydaZo.Devices;

namespace CydaZo.FirmwareUpdate
{
    public interface IFirmwareUpdaterProcess
    {
        ExitCode PerformUpgrade(IUpdateableDevice device);
    }
}
