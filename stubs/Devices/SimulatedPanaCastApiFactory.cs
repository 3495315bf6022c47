// Stand-in for the PanaCast camera API library: opens the API over the simulated cameras.
using CytaDor.DeviceApis.PanaCast;

namespace Stubs.Devices
{
    /// <summary>
    /// Opens the camera API over the simulated PanaCast cameras.
    /// </summary>
    public class SimulatedPanaCastApiFactory : IPanaCastApiFactory
    {
        public IPanaCastApi CreateApi()
        {
            return new SimulatedPanaCastApi();
        }
    }
}
