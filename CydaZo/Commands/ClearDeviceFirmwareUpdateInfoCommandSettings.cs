using CytaDor.CommandLineParser.ParameterAttributes;

namespace CydaZo.Commands
{
    /// <summary>
    /// Settings for removing all added device firmware update info.
    /// </summary>
    public class ClearDeviceFirmwareUpdateInfoCommandSettings
    {
        [Switch("clearupdateinfo", Description = "Remove all added device firmware update info.")]
        [Required]
        public bool ClearUpdateInfo { get; set; }
    }
}
