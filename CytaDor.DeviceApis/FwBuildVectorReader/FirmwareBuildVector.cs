using System;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    /// <summary>
    /// The manifest of a firmware package.
    /// </summary>
    public class FirmwareBuildVector
    {
        /// <summary>
        /// The lowest updater version that may install the package; null when the package sets
        /// none.
        /// </summary>
        public Version MinFwuAppVersionWindows { get; set; }
    }
}
