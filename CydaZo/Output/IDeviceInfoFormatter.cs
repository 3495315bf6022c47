/*
 * Turns a sequence of device information records into a single output string.
 */
using System.Collections.Generic;

namespace CydaZo.Output
{
    public interface IDeviceInfoFormatter
    {
        string Format(IEnumerable<DeviceInfo> devices);
    }
}
