namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// The firmware update protocols, numbered as the catalogue's fwUpdateProtocolId.
    /// </summary>
    public enum FirmwareUpdateProtocolId
    {
        Dranebex = 0x01,
        Sitel = 0x04,
        Conexant = 0x05,
        CphAdvance = 0x06,
        DranebexUsbOta = 0x07,
        Qualcomm = 0x0A,
        MxUvc = 0x0B
    }
}
