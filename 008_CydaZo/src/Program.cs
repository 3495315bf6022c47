using CydaZo.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CydaZo.Helpers;
using CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using CydaZo.Logging;
using CydaZo.Devices.Matching;
using CydaZo.Devices;
using CydaZo.Commands.Spi;
using CydaZo.Commands;
using CydaZo.Configuration;

namespace CydaZo
{
    /// <summary>
    /// Progress states of an update run; Error, Complete and AlreadyUpToDate end it.
    /// </summary>
    internal enum ProgressState
    {
        Starting,
        Updating,
        Error,
        Complete,
        AlreadyUpToDate
    };
}
