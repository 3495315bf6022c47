// Stand-in for the native PS-key library that writes a BlueCore device's persistent store: here
// the serial number of the simulated device in firmware update mode.
using System.Linq;
using Stubs.Devices;

namespace BluecorePsKeyApi
{
    /// <summary>
    /// Writes PS keys of the device that is in firmware update mode.
    /// </summary>
    public class PsKeyApi
    {
        /// <summary>
        /// Appends the text to the serial number of the simulated device in firmware update mode;
        /// the device then resets into normal mode. DeviceNotFound when no device is in that mode.
        /// </summary>
        public ReturnCode UpdateSerialNumber(string appendix)
        {
            ReturnCode result = ReturnCode.DeviceNotFound;
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = devices.FirstOrDefault(d => d.IsInDfuMode);
                if (device == null)
                {
                    return false;
                }

                device.SerialNumber += appendix;
                device.Mode = "normal";
                result = ReturnCode.OK;
                return true;
            });
            return result;
        }
    }
}
