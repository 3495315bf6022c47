namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Updates a Conexant device (protocol 0x05) through the DFU engine.
    /// </summary>
    public class ConexantFirmwareUpdater : DfuEngineFirmwareUpdater
    {
        internal ConexantFirmwareUpdater(IDevice device, string firmwareFile)
            : base(device, firmwareFile, null)
        {
        }

        internal ConexantFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
            : base(recoverableDevice, firmwareFile)
        {
        }
    }
}
