namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
    /// <summary>
    /// Holds the result codes of creating an over-the-air updater. The factory that creates the
    /// updaters joins here with the firmware update issues.
    /// </summary>
    public class FirmwareUpdaterFactory
    {
        public enum ReturnCode
        {
            NO_ERROR,
            PIDMISMATCH,
            OTA_FWU_NOT_SUPPORTED,
            DEVICE_NOT_FOUND_IN_RECORD
        }
    }
}
