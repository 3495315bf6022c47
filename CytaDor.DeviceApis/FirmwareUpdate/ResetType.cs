namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// What a GnpProp.Reset command does.
    /// </summary>
    public enum ResetType
    {
        Reboot = 0x01
    }
}
