namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// GN protocol addresses: the USB device itself, the first headset paired to it, the desk hub
    /// it sits behind, and "no address".
    /// </summary>
    public enum Address : byte
    {
        BASE = 1,
        HS1 = 4,
        DESK_HUB = 48,
        GN_NO = 0xFF
    }
}
