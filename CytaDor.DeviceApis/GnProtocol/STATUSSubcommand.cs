namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Reads of the status command (0x0D) that tell whether a device is in use. The numbers are of
    /// our choosing; the code names none.
    /// </summary>
    public enum STATUSSubcommand : byte
    {
        /// <summary>
        /// Byte 0 of the reply: bit 0x04 is set while the USB connection to the host is active.
        /// </summary>
        USB_STATE = 0x30,

        /// <summary>
        /// Byte 0 of the reply: 0 off, 1 video, 2 audio, 3 video and audio streaming.
        /// </summary>
        VIDEO_CAMERA = 0x31
    }
}
