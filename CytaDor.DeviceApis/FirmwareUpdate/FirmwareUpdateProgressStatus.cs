namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// The state an update reports with its progress.
    /// </summary>
    public enum FirmwareUpdateProgressStatus
    {
        NormalModeUpdateSuccessfullyCompleted,
        HeadsetNotDocked,
        PreconditionsNotSatisfied,
        NormalModeTimeout,
        DeviceNotFound,
        FailedToDetectMassStorageDevice
    }
}
