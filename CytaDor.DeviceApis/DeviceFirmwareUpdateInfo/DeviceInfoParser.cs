using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// Reads files whose root is FenlarioDeviceFirmwareUpdateInfo with one &lt;device&gt; element
    /// per device. A missing file throws FileNotFoundException; a malformed one XmlException.
    /// </summary>
    public class DeviceInfoParser : IDeviceInfoParser
    {
        public IDeviceFwuInfoRepository LoadFrom(string[] files)
        {
            var devices = new List<Device>();
            foreach (string file in files)
            {
                var doc = new XmlDocument();
                doc.Load(file);

                if (doc.DocumentElement == null || doc.DocumentElement.Name != "FenlarioDeviceFirmwareUpdateInfo")
                {
                    throw new XmlException("Invalid root element in " + file);
                }

                devices.AddRange(doc.SelectNodes("/FenlarioDeviceFirmwareUpdateInfo/device").Cast<XmlNode>().Select(node => new Device(node)));
            }

            return new DeviceFwuInfoRepository(devices);
        }
    }
}
