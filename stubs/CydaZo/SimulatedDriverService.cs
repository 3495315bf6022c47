// Stand-in for the operating system's driver installer, as CydaZo asks it: compiled into CydaZo,
// it answers from the device stand-in's UsbUtilities.
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo
{
    /// <summary>
    /// Tells whether the simulated machine installs a driver now.
    /// </summary>
    public class SimulatedDriverService : IDriverService
    {
        public bool IsDriverInstallationInProgress() => UsbUtilities.IsDriverInstallationInProgress();
    }
}
