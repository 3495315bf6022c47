using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// The firmware version a device reports, or <see cref="Unknown"/> when it reports none.
    /// </summary>
    public sealed class FirmwareVersion
    {
        public static readonly FirmwareVersion Unknown = new FirmwareVersion(null);

        private FirmwareVersion(Version version)
        {
            Version = version;
        }

        /// <summary>
        /// Null for <see cref="Unknown"/>.
        /// </summary>
        public Version Version { get; }

        public bool IsUnknown => Version == null;

        public static FirmwareVersion From(Version version)
        {
            return version == null ? Unknown : new FirmwareVersion(version);
        }

        /// <summary>
        /// Parses text such as "1.16.0"; surrounding white space is ignored. Text that is not a
        /// version throws FormatException.
        /// </summary>
        public static FirmwareVersion Parse(string text)
        {
            if (!Version.TryParse(text?.Trim(), out Version version))
            {
                throw new FormatException($"'{text}' is not a firmware version.");
            }

            return new FirmwareVersion(version);
        }

        /// <summary>
        /// True when this version is lower than <paramref name="current"/>. Missing build and
        /// revision parts count as 0, so 1.2 is no downgrade from 1.2.0. An unknown version on
        /// either side is never a downgrade.
        /// </summary>
        public bool IsDowngradeFrom(FirmwareVersion current)
        {
            if (IsUnknown || current == null || current.IsUnknown)
            {
                return false;
            }

            return Normalize(Version) < Normalize(current.Version);
        }

        public override string ToString() => IsUnknown ? "Unknown" : Version.ToString();

        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
