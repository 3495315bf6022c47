using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a Dranebex device (protocol 0x01) through the DFU engine; a given action may switch
    /// it to firmware update mode instead of its own command.
    /// </summary>
    public class DranebexFirmwareUpdater : DfuEngineFirmwareUpdater
    {
        internal DranebexFirmwareUpdater(IDevice device, string firmwareFile, Action dfuModeAction = null)
            : base(device, firmwareFile, dfuModeAction)
        {
        }

        internal DranebexFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
            : base(recoverableDevice, firmwareFile)
        {
        }
    }
}
