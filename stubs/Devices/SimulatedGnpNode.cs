// Stand-in for one GN protocol node of a simulated device (the device itself, a paired headset, a
// desk hub): the values it answers with.
using System.Collections.Generic;

namespace Stubs.Devices
{
    /// <summary>
    /// Supports lists the requests the node answers (IDENT and status subcommand names, the pack
    /// reads LANGUAGE_PACK_REGION, LANGUAGE_PACK_VERSION, TUNE_PACK_REGION and TUNE_PACK_VERSION,
    /// ENTER_FWU_MODE, and BATTERY and OTA, see SimulatedOtaTarget); every other request NACKs.
    /// Values left out fall back to the device's own.
    /// </summary>
    public class SimulatedGnpNode
    {
        public List<string> Supports { get; set; } = new List<string>();

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public string ProductId { get; set; }

        public string DfuProductId { get; set; }

        public List<int> FwuProtocols { get; set; }

        /// <summary>
        /// The TYPE answer as hex bytes, e.g. "00 03 11".
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// The VERSION_REQ answer as hex bytes: hardware id, configuration id.
        /// </summary>
        public string VersionReq { get; set; }

        /// <summary>
        /// The region and version of the language pack and of the tune pack the node has.
        /// </summary>
        public int? LanguagePackRegion { get; set; }

        public string LanguagePackVersion { get; set; }

        public int? TunePackRegion { get; set; }

        public string TunePackVersion { get; set; }

        public bool Busy { get; set; }

        public bool CameraBusy { get; set; }

        /// <summary>
        /// The battery level in percent.
        /// </summary>
        public int? BatteryLevel { get; set; }

        /// <summary>
        /// The over the air update in progress, until the node runs the image.
        /// </summary>
        public SimulatedOtaTransfer Ota { get; set; }
    }
}
