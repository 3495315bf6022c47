namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// GN protocol commands the updaters send by number.
    /// </summary>
    public enum GnpProp
    {
        /// <summary>
        /// Resets the device; the data byte is a ResetType.
        /// </summary>
        Reset = 0x05
    }
}
