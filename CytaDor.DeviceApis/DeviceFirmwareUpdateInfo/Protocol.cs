namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// The firmware update protocol a catalogue device names in fwUpdateProtocolId.
    /// </summary>
    public class Protocol
    {
        public Protocol(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
