/*
 * Declares two disposable interfaces keyed by device serial number: one gets the firmware version
 * and updates firmware, the other waits for reboot completion.
 */
using System;

namespace CydaZo.PanaCast
{
    public interface IPanaCastFwUpdater : IDisposable
    {
        Version GetFirmwareVersion(string serialNumber);
        void UpdateFirmware(string serialNumber, string firmwarePath);
    }
    
    public interface IPanaCastRebootChecker : IDisposable
    {
        void WaitForRebootComplete(string serialNumber);
    }
}
