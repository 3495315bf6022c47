// Stand-in for one HID top level collection of a simulated device and the usages its reports
// carry.
using System.Collections.Generic;

namespace Stubs.Devices
{
    /// <summary>
    /// A HID top level collection; GnProtocol marks the one that carries GN protocol packets.
    /// </summary>
    public class SimulatedCollection
    {
        public string MainUsagePage { get; set; }

        public bool GnProtocol { get; set; }

        public bool LyncCertified { get; set; }

        public List<SimulatedUsage> Usages { get; set; } = new List<SimulatedUsage>();
    }
}
