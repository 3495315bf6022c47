namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// The state an update reports with its progress. The updaters name some states their own
    /// way; each such name is one more name of the same value.
    /// </summary>
    public enum FirmwareUpdateProgressStatus
    {
        NormalModeUpdateSuccessfullyCompleted,
        TransferCompleted = NormalModeUpdateSuccessfullyCompleted,
        UpdateCompletedReconnecting = NormalModeUpdateSuccessfullyCompleted,
        SuccessfulCompletion = NormalModeUpdateSuccessfullyCompleted,
        CompletedSuccessfully = NormalModeUpdateSuccessfullyCompleted,
        HeadsetNotDocked,
        PreconditionsNotSatisfied,
        PreconditionsNotMet = PreconditionsNotSatisfied,
        NormalModeTimeout,
        FailedNoReboot = NormalModeTimeout,
        DeviceNotFound,
        FailedNoDevice = DeviceNotFound,
        FailedToDetectMassStorageDevice,
        Error,
        Failed,
        FailedToEnterUpdateMode,
        FailedToStartUpdate,
        FailedLibraryError,
        FlashEraseTimeout,
        VerificationFailed,
        ErrorUpdateFailedStatusDescription,
        DeviceRemoved,
        Preparing,
        PreparingToTransfer,
        ErasingFlash,
        Erasing,
        TransferringFile,
        VerifyingRemoteApp,
        UpdateInProgressUpdatingFirmware,
        VersionDifferentStartingUpgrade,
        RebootingDevice,
        RebootComplete,
        RestartingDevice,
        DetectingDeviceInUpdateMode,
        WaitingForFirmwareUpdateDriver
    }
}
