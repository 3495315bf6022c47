namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    /// <summary>
    /// Where the user's added firmware update info files are kept.
    /// </summary>
    public interface IFirmwareUpdateInfoSettings
    {
        string FirmwareUpdateInfoPath { get; }
    }
}
