namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Whether an update can start, and if not, why.
    /// </summary>
    public enum PreconditionStatusCode
    {
        Success,
        HeadsetNotDocked,
        HeadsetNotConnected,
        DfuDriverLoadFailed,
        RegionNotFoundInBuildVector,
        LanguageNotFoundInBuildVector,
        InvalidBuildVector,
        FirmwareDoesNotMatchDevice,
        HaveSameVersion,
        BatteryTooLowForOtaUpdate,
        ChargingCaseBatteryLevelTooLow
    }
}
