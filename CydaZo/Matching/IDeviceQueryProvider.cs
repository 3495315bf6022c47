/*
 * Supplies a device query on request, taking no input.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Matching;

public interface IDeviceQueryProvider
{
    DeviceQuery GetDeviceQuery();
}
