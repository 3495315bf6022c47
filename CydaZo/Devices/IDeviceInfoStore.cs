using System.Collections.Generic;

namespace CydaZo.Devices
{
    /// <summary>
    /// Stores and removes the device metadata files that say which firmware updater applies to each
    /// device type. Callers read the file names from here rather than scanning the disk themselves.
    /// </summary>
    public interface IDeviceInfoStore
    {
        /// <summary>
        ///     Retrieve the name of metadata files from which it is possible to obtain FW information for devices of that type.
        /// </summary>
        /// <returns>Metadata files names.</returns>
        IEnumerable<string> GetDeviceFwuInfoFiles();
        
        /// <summary>
        ///     Creates a file where fwu device information (FW updater for the device) can be read.
        /// </summary>
        /// <param name="deviceInfoXmlFilename">Name of the file where device info is stored</param>
        void AddDeviceFwuInfoFile(string deviceInfoXmlFilename);

        /// <summary>
        ///     Deletes the metadata files from which it is possible to obtain FW information for all devices.
        /// </summary>
        /// <returns>Files and directories that was deleted</returns>
        ClearResult Clear();
    }
}
