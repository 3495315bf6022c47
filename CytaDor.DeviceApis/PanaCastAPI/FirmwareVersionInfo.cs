using System;

namespace PanaCastAPI.PanaCast
{
    /// <summary>
    /// The firmware version a PanaCast camera reports.
    /// </summary>
    public class FirmwareVersionInfo
    {
        public FirmwareVersionInfo(Version firmwareVersion)
        {
            FirmwareVersion = firmwareVersion;
        }

        public Version FirmwareVersion { get; }
    }
}
