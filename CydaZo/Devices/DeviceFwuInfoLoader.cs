/*
 * Builds the device firmware-update info repository once and caches it for later calls. It parses
 * the default XML named by the configuration first. It then parses each file the store lists and
 * merges it into the result, in the order the store returns them.
 */
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.Commands;

namespace CydaZo.Devices
{
    public interface IDeviceFwuInfoLoader
    {
        IDeviceFwuInfoRepository LoadDefaultDeviceFwuInfo();
    }

    class DeviceFwuInfoLoader : IDeviceFwuInfoLoader
    {
        private readonly IDeviceInfoParser deviceInfoParser;
        private readonly IDeviceInfoConfiguration settings;
        private readonly IDeviceInfoStore deviceInfoStore;

        private IDeviceFwuInfoRepository deviceInfo;

        public DeviceFwuInfoLoader(IDeviceInfoParser deviceInfoParser, IDeviceInfoConfiguration settings, IDeviceInfoStore deviceInfoStore)
        {
            this.deviceInfoParser = deviceInfoParser;
            this.settings = settings;
            this.deviceInfoStore = deviceInfoStore;
        }

        public IDeviceFwuInfoRepository LoadDefaultDeviceFwuInfo()
        {
            // Only the first call parses; later calls return the cached repository, even if files
            // were added to the store since then.
            if (deviceInfo == null)
            {
                deviceInfo = deviceInfoParser.LoadFrom(new[] { settings.DeviceInfoXmlFilename });

                foreach (var deviceInfoFile in deviceInfoStore.GetDeviceFwuInfoFiles())
                {
                    var deviceInfoRepository = deviceInfoParser.LoadFrom(new[] { deviceInfoFile });
                    deviceInfo = deviceInfo.MergeWith(deviceInfoRepository);
                }
            }

            return deviceInfo;
        }
    }
}
