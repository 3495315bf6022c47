/*
 * Statuses an update's precondition check returns; an alias shares its value with the member it
 * names, so a comparison with Success also holds for OK, Ok and UpdateIsNeeded.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Whether an update can start, and if not, why. The updaters name some statuses their own
    /// way; each such name is one more name of the same value.
    /// </summary>
    public enum PreconditionStatusCode
    {
        /// <summary>
        /// Being first, Success is 0, which is also the default of an unset field of this type.
        /// </summary>
        Success,
        OK = Success,
        Ok = Success,
        UpdateIsNeeded = Success,
        /// <summary>
        /// A member without a value is one more than the line above it, alias or not, so
        /// HeadsetNotDocked is 1; adding or moving a member renumbers every member below it.
        /// </summary>
        HeadsetNotDocked,
        HeadsetNotConnected,
        DfuDriverLoadFailed,
        RegionNotFoundInBuildVector,
        LanguageNotFoundInBuildVector,
        WrongLanguage = LanguageNotFoundInBuildVector,
        /// <summary>
        /// WrongLanguage above is 5, so this is 6.
        /// </summary>
        InvalidBuildVector,
        WrongFileFormat = InvalidBuildVector,
        BadFileDataFormat = InvalidBuildVector,
        CorruptBuildVectorInFileMaybeNoInternet = InvalidBuildVector,
        COULD_NOT_LOAD_BVC_FILE = InvalidBuildVector,
        FirmwareDoesNotMatchDevice,
        ProductIdVerificationFailed = FirmwareDoesNotMatchDevice,
        FirmwareSetNotCompatibleWithDevice = FirmwareDoesNotMatchDevice,
        DEVICE_NOT_SUPPORTED_BY_FIRMWARE_FILE = FirmwareDoesNotMatchDevice,
        IncompatibleProduct = FirmwareDoesNotMatchDevice,
        /// <summary>
        /// IncompatibleProduct above is 7, so this is 8.
        /// </summary>
        HaveSameVersion,
        FirmwareIsAlreadyUpToDate = HaveSameVersion,
        FirmwareAlreadyUpToDate = HaveSameVersion,
        SameVersion = HaveSameVersion,
        SKIPPING_USB_PID_PREVENTION_IF_UP_TO_DATE = HaveSameVersion,
        BatteryTooLowForOtaUpdate,
        BatteryLevelTooLow = BatteryTooLowForOtaUpdate,
        ChargingCaseBatteryLevelTooLow,
        FileNotFound,
        FirmwareImageNotFound = FileNotFound,
        FIRMWARE_FILE_DOES_NOT_EXIST = FileNotFound,
        FailedToGetFirmwareUpdateModeProductId,
        COULD_NOT_READ_DEVICE_INFORMATION = FailedToGetFirmwareUpdateModeProductId,
        DranebexCouldNotGetFwVersion = FailedToGetFirmwareUpdateModeProductId,
        UPDATEABLE_DEVICE_NO_LONGER_PRESENT,
        UploadRefused,
        UnknownError,
        NEW_INSTANCE_NEEDED = UnknownError,
        /// <summary>
        /// NEW_INSTANCE_NEEDED above is UnknownError, 15, so this is 16.
        /// </summary>
        InvalidAddin,
        ReceiverNeedsRepair,
        DeviceNotUpToDate,
        WillNotUpdateAsRequested
    }
}
