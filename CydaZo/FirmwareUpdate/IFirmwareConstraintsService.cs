using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CydaZo.Helpers;

namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Turns an XML constraints file on disk into the constraints that IsFirmwareDowngradeAllowed
    /// checks against.
    /// </summary>
    public interface IFirmwareConstraintsService
    {
        /// <summary>
        /// Loads a constrains file into a <see cref="FwVersionConstraints"/> object
        /// </summary>
        /// <param name="filename">A valid XML constraints file that lives on system disk</param>
        /// <returns>A filled <see cref="FwVersionConstraints"/> object</returns>
        FwVersionConstraints LoadConstraintsFromFile(string filename);
    }
}
