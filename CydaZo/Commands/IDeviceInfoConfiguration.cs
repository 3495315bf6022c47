
/*
 * Holds the filename of the default device info XML, which the loader parses before any stored
 * files.
 */
namespace CydaZo.Commands
{
    public interface IDeviceInfoConfiguration
    {
        string DeviceInfoXmlFilename { get; }
    }
}
