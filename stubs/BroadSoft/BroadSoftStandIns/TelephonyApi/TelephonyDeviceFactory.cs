// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: the factory that opens a headset by its USB path. Here every path opens a SimulatedHeadset.
namespace TelephonyApi
{
    /// <summary>
    /// Opens the headset at a USB path.
    /// </summary>
    public class TelephonyDeviceFactory
    {
        /// <summary>
        /// Opens the headset whose primary USB path is given. Returns null for an empty path, as
        /// there is no device to open.
        /// </summary>
        public ITelephonyDevice CreateInstance(string primaryPath, string[] secondaryPaths, object context)
        {
            if (string.IsNullOrEmpty(primaryPath))
            {
                return null;
            }
            return new SimulatedHeadset(primaryPath, secondaryPaths);
        }
    }
}
