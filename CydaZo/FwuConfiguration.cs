/*
 * Holds the settings of the firmware update job as filled by the command-line parser. It also
 * derives SkipSubtargets, default XML paths next to the executable, and never-null product id
 * lists for device matching.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;
using CydaZo.Commands;
using CydaZo.Configuration;

namespace CydaZo
{
    /// <summary>
    /// Settings of the firmware update, the job that runs when no other command is given.
    /// </summary>
    public class FwuConfiguration : ILogConfiguration, IDeviceInfoConfiguration, IDeviceMatchConfiguration
    {
        /// <summary>
        /// Empty when the assembly location has no directory. Then Path.Combine("",
        /// "DeviceInfo.xml") yields just "DeviceInfo.xml", which resolves against the current
        /// directory.
        /// </summary>
        private static readonly string ExecutableDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

        [Parameter("f", "firmware", Description = "Firmware filename")]
        [Required]
        public string FirmwareFile { get; set; }

        [Parameter("protocol", Description = "Firmware update protocol to use instead of the device's own")]
        [Hidden]
        public string Protocol { get; set; }

        [Switch("d", Description = "Allow downgrade. Default is to disallow firmware downgrade.")]
        public bool AllowDowngrade { get; set; }

        [Switch("alltargets", Description = "Update all targets. Default is to skip subtargets that are already up to date")]
        public bool UpdateAllTargets { get; set; }

        /// <summary>
        /// Inverse of the alltargets switch: without the switch, already up-to-date subtargets are
        /// skipped.
        /// </summary>
        public bool SkipSubtargets => !UpdateAllTargets;

        [Switch("nosnupdate", Description = "Skip update of DRANEBEX serial number")]
        public bool SkipSerialNumberUpdate { get; set; }

        /// <summary>
        /// Used unless -x gives another file.
        /// </summary>
        [Parameter("x", Description = "Include the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(ExecutableDirectory, "DeviceInfo.xml");

        [Parameter("c", Description = "Include the specified FwVersionConstraints.xml file")]
        public string FwVersionConstraintsXmlFilename { get; set; } = Path.Combine(ExecutableDirectory, "FwVersionConstraints.xml");

        /// <summary>
        /// null! means the parser must fill these groups before any derived property is read;
        /// otherwise ProductIds and DfuProductIds throw NullReferenceException.
        /// </summary>
        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; } = null!;

        [ParameterGroup(Description = "Firmware Configuration")]
        public FirmwareConfiguration FirmwareConfiguration { get; set; } = null!;

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; } = null!;

        /// <summary>
        /// Empty rather than null when no product ids were given, so callers can enumerate without
        /// a null check.
        /// </summary>
        public IReadOnlyCollection<int> ProductIds => DeviceIdentificationSettings.InitialProductIds ?? new int[0];

        public IReadOnlyCollection<int> DfuProductIds => DeviceIdentificationSettings.DfuProductIds ?? new int[0];
    }
}
