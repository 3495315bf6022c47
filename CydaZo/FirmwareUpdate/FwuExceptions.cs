/*
 * Defines the exceptions raised by firmware-update steps, each carrying a message for the user.
 * Several use fixed text, some build it from a status or a version, and the headset, failure and
 * OTA exceptions take the caller's message unchanged.
 */
using System;
using System.Xml;
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// The text is fixed, so it carries no detail about which firmware or device differed.
    /// </summary>
    public class FirmwareDoesNotMatchDeviceException : Exception
    {
        public FirmwareDoesNotMatchDeviceException() : base("Error: Firmware file does not match the device")
        {
        }
    }

    public class InvalidBuildVectorException : Exception
    {
        public InvalidBuildVectorException() : base("Error: Invalid build vector")
        {
        }

        /// <summary>
        /// Only the XmlException's message text is kept; the exception itself is not set as
        /// InnerException.
        /// </summary>
        public InvalidBuildVectorException(XmlException ex)
            : base("BuildVector load exception: " + ex.Message )
        {
        }
    }

    public class LanguageNotFoundInBuildVectorException : Exception
    {
        public LanguageNotFoundInBuildVectorException() : base("Error: Language not found in build vector")
        {
        }
    }

    public class PreconditionsNotSatisfiedException : Exception
    {
        /// <summary>
        /// The status is appended in its string form after the fixed prefix.
        /// </summary>
        public PreconditionsNotSatisfiedException(PreconditionStatusCode status)
            : base("Error: Precondition not satisfied: " + status)
        {
        }
    }

    public class RegionNotFoundInBuildVectorException : Exception
    {
        public RegionNotFoundInBuildVectorException() : base("Error: Region not found in build vector")
        {
        }
    }

    /// <summary>
    /// Raised when the build vector's minimum tool version for Windows is 999.999.999.999, which
    /// marks firmware that no version of this tool may install.
    /// </summary>
    public class FirmwareUpdateNotSupportedForDeviceException : Exception
    {
        public FirmwareUpdateNotSupportedForDeviceException() : base(
            "Firmware update for this device is not supported on Windows")
        {
        }
    }

    /// <summary>
    /// Carries a fixed message only; the exception itself does not check the processor type.
    /// </summary>
    public class FirmwareUpdateNotSupportedOnArmException : Exception
    {
        public FirmwareUpdateNotSupportedOnArmException() : base(
            "Error: Firmware update for this device is not supported on ARM processor")
        {
        }
    }

    public class HeadsetNotConnectedException : Exception
    {
        /// <summary>
        /// The caller supplies the full message, and no prefix is added.
        /// </summary>
        public HeadsetNotConnectedException(string message) :
            base(message)
        {
        }
    }

    public class HeadsetNotDockedException : Exception
    {
        public HeadsetNotDockedException(string message) :
            base(message)
        {
        }
    }

    public class FirmwareUpdateNotSupportedInThisVersionException : Exception
    {
        /// <summary>
        /// The version is formatted into the text, so new Version(2, 1) gives 'requires at least
        /// version 2.1 of CydaZo.exe'.
        /// </summary>
        public FirmwareUpdateNotSupportedInThisVersionException(Version requiredVersion) :
            base($"The selected firmware requires at least version {requiredVersion} of CydaZo.exe")
        {
        }
    }

    public class FirmwareUpdateFailedException : Exception
    {
        /// <summary>
        /// The message is passed through as given, without the 'Error:' prefix the fixed texts use.
        /// </summary>
        public FirmwareUpdateFailedException(string message) :
            base(message)
        {
        }
    }

    public class OtaFwuNotSupportedException : Exception
    {
        public OtaFwuNotSupportedException(string message) :
            base(message)
        {
        }
    }
}
