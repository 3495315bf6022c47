/*
 * Turns the parsed Device Identification settings into a DeviceQuery for the matcher, rebuilding
 * it on every call.
 */
using CydaZo.Commands;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Matching;

/// <summary>
/// Builds the device query from the Device Identifier options of the command line.
/// </summary>
public class CommandLineDeviceQueryProvider : IDeviceQueryProvider
{
    private readonly IDeviceMatchConfiguration configuration;

    public CommandLineDeviceQueryProvider(IDeviceMatchConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public DeviceQuery GetDeviceQuery()
    {
        var settings = configuration.DeviceIdentificationSettings;
        // Values are copied as given, so options left out stay null or empty, and DeviceMatcher
        // creates no matcher for those.
        return new DeviceQuery
        {
            DeviceInstanceId = settings.DeviceInstanceId,
            ProductIds = settings.InitialProductIds,
            DfuProductIds = settings.DfuProductIds,
            SerialNumber = settings.SerialNumber
        };
    }
}
