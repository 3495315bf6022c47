namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Reports update progress in percent; updateEnded is true with the last report.
    /// </summary>
    public delegate void FirmwareUpdateProgressHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message);
}
