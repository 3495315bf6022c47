/*
 * Runs a firmware upgrade on the given device type and returns an exit code.
 */
using CydaZo.Devices;

namespace CydaZo.FirmwareUpdate
{
    public interface IPanaCastFirmwareUpdater
    {
        ExitCode PerformUpgrade(PanaCastDevice device);
    }
}
