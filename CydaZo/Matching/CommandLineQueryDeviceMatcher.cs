/*
 * Connects the command-line query provider to a device matcher, so callers get matched devices
 * without building a query themselves.
 */
using System.Collections.Generic;
using CydaZo.Devices.Matching;

namespace CydaZo.Matching;

/// <summary>
/// Matches devices against the query built from the command line.
/// </summary>
public class CommandLineQueryDeviceMatcher : ICommandLineQueryDeviceMatcher
{
    private readonly IDeviceMatcher deviceMatcher;
    private readonly IDeviceQueryProvider queryProvider;

    public CommandLineQueryDeviceMatcher(IDeviceMatcher deviceMatcher, IDeviceQueryProvider queryProvider)
    {
        this.deviceMatcher = deviceMatcher;
        this.queryProvider = queryProvider;
    }

    /// <summary>
    /// Builds a fresh query on each call. NoMatchingDeviceException and
    /// AmbiguousDeviceIdentificationException from the matcher reach the caller unchanged.
    /// </summary>
    public MatchingDevice GetMatchingDevice() => deviceMatcher.GetMatchingDevice(queryProvider.GetDeviceQuery());

    public IEnumerable<MatchingDevice> GetAllMatchingDevices() => deviceMatcher.GetAllMatchingDevices(queryProvider.GetDeviceQuery());
}
