/*
 * Lets settings types expose the device identification options they carry.
 */
using CydaZo.Configuration;

namespace CydaZo.Commands;

public interface IDeviceMatchConfiguration
{
    DeviceIdentificationSettings DeviceIdentificationSettings { get; }
}
