using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a CphAdvance device (protocol 0x06) through the DFU engine; a given action may
    /// switch it to firmware update mode instead of its own command.
    /// </summary>
    public class CphAdvanceFirmwareUpdater : DfuEngineFirmwareUpdater
    {
        internal CphAdvanceFirmwareUpdater(IDevice device, string firmwareFile, Action dfuModeAction = null)
            : base(device, firmwareFile, dfuModeAction)
        {
        }

        internal CphAdvanceFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
            : base(recoverableDevice, firmwareFile)
        {
        }
    }
}
