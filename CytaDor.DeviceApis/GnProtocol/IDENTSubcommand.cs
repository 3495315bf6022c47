namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Reads of the IDENT command (2). TYPE and VERSION_REQ carry numbers of our choosing; the code
    /// names no value for them.
    /// </summary>
    public enum IDENTSubcommand : byte
    {
        NAME = 0x00,
        ID = 0x01,
        TYPE = 0x02,
        VERSION = 0x03,
        VERSION_REQ = 0x04,
        PID = 0x11,
        DFU_PID = 0x13,
        FWU_PROTOCOL = 0x14
    }
}
