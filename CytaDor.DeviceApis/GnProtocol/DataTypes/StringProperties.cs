namespace CytaDor.DeviceApis.GnProtocol.DataTypes
{
    /// <summary>
    /// How a string lies in packet data.
    /// </summary>
    public enum StringProperties
    {
        /// <summary>
        /// The string fills the data; the firmware may pad it at the end with zero bytes, and no
        /// zero byte ends it early.
        /// </summary>
        UsePackageOrFirmwarePaddingNeverNullTerminated
    }
}
