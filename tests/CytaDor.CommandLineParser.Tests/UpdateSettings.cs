using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Tests
{
    /// <summary>
    /// A command's settings: a required switch, a group and a default value.
    /// </summary>
    public class UpdateSettings
    {
        [Switch("update", "u")]
        [Required]
        public bool Update { get; set; }

        [Parameter("file", Description = "Firmware file")]
        public string File { get; set; } = "default.bin";

        [Parameter("tunelang")]
        public int TuneLanguage { get; set; }

        [ParameterGroup(Description = "Device")]
        public DeviceSettings Device { get; set; }

        public string NotAnOption { get; set; }
    }
}
