namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Writes of the DFU command (7).
    /// </summary>
    public enum DFUSubcommand : byte
    {
        FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING = 0x01
    }
}
