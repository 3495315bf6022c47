/*
 * Defines the numeric exit codes the commands return, one per outcome, from success through each
 * distinct failure. Every member has an explicit value, and all but Success carry a
 * DescriptionAttribute holding a user-facing sentence for that outcome. Zero means plain success.
 * Every other value, including the partial-success codes, is non-zero.
 */
using System.ComponentModel;

namespace CydaZo
{
    /// <summary>
    /// The numbers are spelled out, so moving or inserting a member changes no existing value.
    /// Values 0 through 43 are all taken, so a new code should use 44; reusing a number would make
    /// two outcomes indistinguishable.
    /// </summary>
    public enum ExitCode
    {
        /// <summary>
        /// Success is the only member without a Description and the only zero value. The list
        /// commands and the match command return it whenever nothing throws, even when no device is
        /// found.
        /// </summary>
        Success = 0,
        [Description("A firmware update is already in progress. Only one firmware update can be running at a time.")]
        AlreadyRunning = 1,
        [Description("One or more required arguments are missing.")]
        MissingArguments = 2,
        [Description("One or more arguments are invalid.")]
        InvalidArguments = 3,
        [Description("The specified firmware file does not exist or is invalid.")]
        CannotOpenFirmwareFile = 4,
        [Description("The specified firmware file is invalid.")]
        InvalidFirmwareFile = 5,
        [Description("The specified firmware file does not match the device.")]
        FirmwareFileDoesNotMatchDevice = 6,
        [Description("Failed to initialize device manager.")]
        FailedToInitializeDeviceManager = 7,
        [Description("No matching device attached.")]
        NoMatchingDeviceAttached = 8,
        [Description("Failed to create firmware updater.")]
        FailedToCreateFirmwareUpdater = 9,
        [Description("Headset not docked.")]
        HeadsetNotDocked = 10,
        [Description("Headset not connected.")]
        HeadsetNotConnected = 11,
        [Description("Failed to load DFU driver.")]
        FailedToLoadDfuDriver = 12,
        [Description("The specified region is not supported by the firmware.")]
        RegionNotFoundInBuildVector = 13,
        [Description("The specified language is not supported by the firmware.")]
        LanguageNotFoundInBuildVector = 14,
        [Description("The information in the specified firmware file is not in a valid format.")]
        InvalidBuildVector = 15,
        [Description("Preconditions not satisfied.")]
        PreconditionsNotSatisfied = 16,
        [Description("Failed to start firmware update.")]
        FailedToStartFwUpdate = 17,
        [Description("Firmware update failed.")]
        FirmwareUpdateFailed = 18,
        [Description("Return to normal mode timeout.")]
        ReturnToNormalModeTimeout = 19,
        [Description("The DeviceInfo.xml file could not be found.")]
        DeviceInfoXmlFileNotFound = 20,
        [Description("The DeviceInfo.xml file is invalid.")]
        DeviceInfoXmlFileSyntaxError = 21,
        [Description("The device firmware is already up to date.")]
        FirmwareAlreadyUpToDate = 22,
        [Description("The device is on a newer firmware and downgrading is not allowed.")]
        DowngradeNotAllowed = 23,
        [Description("Firmware update not supported by this version")]
        FirmwareUpdateNotSupportedByThisVersion = 24,
        /// <summary>
        /// Codes 25, 26 and 28 report a finished update that still needs a further step. Because
        /// they are non-zero, a caller that tests only for zero counts them as failures.
        /// </summary>
        [Description("Firmware update was successful, but a power cycle of the device is required.")]
        SuccessButPowerCycleRequired = 25,
        [Description("Firmware update was successful, but the serial number could not be updated.")]
        SuccessButSerialNumberUpdateFailed = 26,
        /// <summary>
        /// The list-attached and match commands return UnknownError when an exception other than a
        /// matching error escapes their work.
        /// </summary>
        [Description("An unexpected error occurred.")]
        UnknownError = 27,
        [Description("Firmware update was successful, but earbuds must be placed in cradle.")]
        SuccessButEarbudsMustBePlacedInCradle = 28,
        [Description("The battery level of the device is too low for an Over-the-Air update.")]
        BatteryLevelTooLowForOtaUpdate = 29,
        [Description("The device could not be updated Over-the-Air. Please connect a USB cable.")]
        FailedToCreateOtaFwUpdaterConnectUsbCable = 30,
        [Description("The device does not support firmware update.")]
        FirmwareUpdateNotSupportedForThisDevice = 31,
        /// <summary>
        /// Codes 32, 33, 34 and 38 keep their explicit numbers even though their descriptions mark
        /// them unused here, so the values after them do not shift.
        /// </summary>
        [Description("Not used on the Windows platform.")]
        SystemExtensionNeedsUserApproval = 32,
        [Description("Not used on the Windows platform.")]
        SystemExtensionNeedsReboot = 33,
        [Description("Not used on the Windows platform.")]
        SystemExtensionActivationFailed = 34,
        /// <summary>
        /// The match command returns ConflictingDeviceIds when the matcher throws a
        /// DeviceMatchingException. AmbiguousDeviceIds below is a separate outcome with the next
        /// value.
        /// </summary>
        [Description("The provided device identification parameters are in conflict with each other.")]
        ConflictingDeviceIds = 35,
        [Description("Multiple devices match the provided device identification parameters.")]
        AmbiguousDeviceIds = 36,
        [Description("Firmware update of the device is not supported on ARM processor.")]
        FirmwareUpdateNotSupportedOnArmProcessor = 37,
        [Description("Not used on the Windows platform.")]
        AccessToVolumeDenied = 38,
        [Description("Could not create log file in specified directory.")]
        FailedToCreateLogFile = 39,
        [Description("The device is currently busy in a call or streaming. Firmware update aborted.")]
        DeviceBusy = 40,
        [Description("Firmware update was canceled as the USB mass storage device could not be detected.")]
        FailedToDetectUsbMassStorageDevice = 41,
        [Description("The battery level of the charging case is too low to run the update.")]
        ChargingCaseBatteryLevelTooLow = 42,
        [Description("The specified firmware update protocol is not supported by the device.")]
        UnsupportedProtocol = 43
    }
}
