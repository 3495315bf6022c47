/*
 * Main hands the arguments to Run and returns its ExitCode as the process exit code. Run answers
 * help and version at once. Otherwise it picks the first listed command whose settings the parser
 * sees as requested, or else the firmware update settings, and parses the arguments into that
 * settings type. If the settings implement ILogConfiguration, it sets up the log file. It then
 * builds a dependency injection container, registering the parsed settings under every interface
 * they implement. Finally it runs either the locked firmware update or the command's Invoke
 * through reflection, and maps any escaping exception through ToExitCode and Describe to an exit
 * code and a console message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CytaDor.CommandLineParser;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.PanaCast;
using Stubs.Devices;
using CydaZo.DeviceInfo;
using CydaZo.Matching;
using NLog.Config;
using NLog.Targets;
using CydaZo.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CydaZo.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using CydaZo.Devices.Matching;
using CydaZo.Devices;
using CydaZo.Commands;
using CydaZo.Configuration;
using CydaZo.PanaCast;

namespace CydaZo
{
    /// <summary>
    /// Progress states of an update run; Error, Complete and AlreadyUpToDate end it.
    /// </summary>
    public enum ProgressState
    {
        Starting,
        Updating,
        Error,
        Complete,
        AlreadyUpToDate
    };

    /// <summary>
    /// The start: runs the command whose required switch or parameter is given, or else the
    /// firmware update, and returns its exit code.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Order matters: Run selects the first command that is requested, and help prints the
        /// commands in this order. Each type must derive from a generic base whose second type
        /// argument is its settings type, because SettingsTypeOf reads it there.
        /// </summary>
        private static readonly Type[] Commands =
        {
            typeof(ListDevicesCommand),
            typeof(ListAttachedDevicesCommand),
            typeof(MatchDevicesCommand),
            typeof(SaveFirmwareUpdateInfoCommand),
            typeof(ClearDeviceFirmwareUpdateInfoCommand)
        };

        public static int Main(string[] args)
        {
            return (int)Run(args);
        }

        private static ExitCode Run(string[] args)
        {
            var parser = new Parser();

            // Help is checked before anything is parsed, so -h or -help anywhere in the arguments
            // wins over every other option, including -v.
            if (args.Any(a => IsOption(a, "h", "help")))
            {
                PrintHelper.PrintSyntax();
                foreach (Type command in Commands)
                {
                    var info = command.GetCustomAttribute<CommandInfoAttribute>();
                    Console.WriteLine(Environment.NewLine + "########## " + info.Title + Environment.NewLine);
                    if (info.Description != null) Console.WriteLine(info.Description);
                    // Prints the parameter help of the command's settings type, not of the command
                    // type itself.
                    Console.WriteLine(parser.GetHelp(SettingsTypeOf(command)));
                }
                return ExitCode.Success;
            }

            if (args.Any(a => IsOption(a, "v", "version")))
            {
                Console.WriteLine(ApplicationInfo.Version);
                return ExitCode.Success;
            }

            // With no requested command, commandType stays null and the arguments are parsed as
            // firmware update settings. That null later decides both the service registration and
            // the update path below.
            Type commandType = Commands.FirstOrDefault(c => parser.IsRequested(SettingsTypeOf(c), args));
            Type settingsType = commandType == null ? typeof(FwuConfiguration) : SettingsTypeOf(commandType);

            object settings;
            try
            {
                // Missing and invalid arguments are reported on the console before logging or
                // services are set up, so they never reach a log file.
                settings = parser.Parse(settingsType, args);
            }
            catch (MissingArgumentException exception)
            {
                Console.WriteLine(exception.Message);
                return ExitCode.MissingArguments;
            }
            catch (InvalidArgumentException exception)
            {
                Console.WriteLine(exception.Message);
                return ExitCode.InvalidArguments;
            }

            // AutoFlush is set first so each Trace write reaches the log file without an explicit
            // flush. Failing to create the log stops the run before any device work.
            if (settings is ILogConfiguration logConfiguration)
            {
                try
                {
                    Trace.AutoFlush = true;
                    Logger.Configure(new TraceLogger(), logConfiguration.LogSettings);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(Describe(ExitCode.FailedToCreateLogFile) + " " + exception.Message);
                    return ExitCode.FailedToCreateLogFile;
                }
            }

            using ServiceProvider services = ConfigureServices(settings, commandType).BuildServiceProvider();
            try
            {
                if (commandType == null)
                {
                    using FileStream updateLock = LockUpdate();
                    // A null stream means another process holds the lock file, so no update starts
                    // and AlreadyRunning is returned. Otherwise the using declaration disposes the
                    // stream when this block ends, which releases the lock.
                    ExitCode result = updateLock == null ? ExitCode.AlreadyRunning : services.GetRequiredService<FirmwareUpdateService>().PerformUpgrade();
                    if (result != ExitCode.Success)
                    {
                        Console.WriteLine(Describe(result));
                    }

                    return result;
                }

                object command = services.GetRequiredService(commandType);
                // The command is called through reflection because its generic base differs per
                // settings type. The method named Invoke receives the parsed settings object, and
                // an exception thrown inside it arrives wrapped in TargetInvocationException.
                return (ExitCode)commandType.GetMethod("Invoke").Invoke(command, new[] { settings });
            }
            catch (Exception exception)
            {
                // Unwrapping lets ToExitCode see the command's own exception type. For example,
                // NoMatchingDeviceException gives NoMatchingDeviceAttached rather than
                // UnknownError.
                if (exception is TargetInvocationException { InnerException: not null } invocation)
                {
                    exception = invocation.InnerException;
                }

                ExitCode exitCode = ToExitCode(exception);
                services.GetRequiredService<ILogger>().LogError(exception, exception.Message);
                Console.WriteLine(Describe(exitCode));
                return exitCode;
            }
        }

        private static IServiceCollection ConfigureServices(object settings, Type commandType)
        {
            var nlogConfiguration = new LoggingConfiguration();
            // All log levels go to a Trace target, so NLog output reaches whatever Trace listeners
            // exist, including the log file set up by Logger.Configure.
            nlogConfiguration.AddRuleForAllLevels(new TraceTarget("trace") { RawWrite = true, Layout = "${level:uppercase=true} ${message} ${exception:format=tostring}" });

            var services = new ServiceCollection();
            services.AddLogging(builder => builder.SetMinimumLevel(LogLevel.Debug).AddNLog(nlogConfiguration));
            // Classes that ask for a plain ILogger share one logger with the category CydaZo.
            services.AddSingleton<ILogger>(provider => provider.GetRequiredService<ILoggerFactory>().CreateLogger("CydaZo"));

            // The one parsed settings object is registered under each interface it implements and
            // under its own type. A service asking for IDeviceInfoConfiguration or for the
            // concrete settings class therefore receives the same instance.
            foreach (Type settingsInterface in settings.GetType().GetInterfaces().Append(settings.GetType()))
            {
                services.AddSingleton(settingsInterface, settings);
            }

            services.AddSingleton<AppSettings>();
            services.AddSingleton<IDeviceInfoStore, AppDataDeviceInfoStore>();
            services.AddSingleton<IDeviceInfoParser, DeviceInfoParser>();
            services.AddSingleton<IDeviceFwuInfoLoader, DeviceFwuInfoLoader>();
            // The default firmware update info is loaded through the registered loader on first
            // request, then shared as a singleton.
            services.AddSingleton(provider => provider.GetRequiredService<IDeviceFwuInfoLoader>().LoadDefaultDeviceFwuInfo());
            services.AddSingleton<IDeviceFactory, DeviceFactory>();
            services.AddSingleton<IHubService>(provider => new HubService(provider.GetRequiredService<IUsbDeviceScannerFactory>(), provider.GetRequiredService<IDeviceFactory>(),
                provider.GetRequiredService<ILogger<HubService>>(), provider.GetService<IFirmwareUpdaterFactory>()));
            services.AddSingleton<IMatchingDeviceRepository, MatchingDeviceRepository>();
            services.AddSingleton<IDeviceMatcher, DeviceMatcher>();
            services.AddSingleton<IDeviceQueryProvider, CommandLineDeviceQueryProvider>();
            services.AddSingleton<ICommandLineQueryDeviceMatcher, CommandLineQueryDeviceMatcher>();
            services.AddSingleton<IUsbDeviceInfoService, SimulatedUsbDeviceInfoService>();
            services.AddSingleton<IUsbDeviceScannerFactory, SimulatedUsbDeviceScannerFactory>();
            services.AddSingleton<IPanaCastApiFactory, SimulatedPanaCastApiFactory>();
            services.AddSingleton<IFwuDeviceFactory, FwuDeviceFactory>();
            services.AddSingleton<IFirmwareUpdaterFactory, FirmwareUpdaterFactory>();
            services.AddSingleton<IFirmwareUpdaterFactoryWrapper, FirmwareUpdaterFactoryWrapper>();
            services.AddSingleton<IBuildVectorValidator, BuildVectorValidator>();
            services.AddSingleton<IFirmwareConstraintsService, FirmwareConstraintsService>();
            services.AddSingleton<IEnvironmentInfo, EnvironmentInfo>();
            services.AddSingleton<IProgressMonitor, ConsoleProgressHandler>();
            services.AddSingleton<IDriverService, SimulatedDriverService>();
            // Transient, so every resolution creates a new FwuManager.
            services.AddTransient<IFirmwareUpdaterProcess, FwuManager>();
            // Built by hand to pass two spans, one second and two minutes, to the
            // PanaCastRebootChecker constructor.
            services.AddTransient<IPanaCastRebootChecker>(provider => new PanaCastRebootChecker(provider.GetRequiredService<IPanaCastApiFactory>(), TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(2)));
            services.AddTransient<IPanaCastFwUpdater, PanaCastFwUpdater>();
            services.AddTransient<IPanaCastFirmwareUpdater, PanaCastFirmwareUpdater>();
            // The two updaters are passed as method groups, not instances, so
            // FirmwareUpdateService gets a fresh transient updater each time it calls one. The
            // device matcher is resolved once and passed directly.
            services.AddSingleton(provider => new FirmwareUpdateService(provider.GetRequiredService<IPanaCastFirmwareUpdater>,
                provider.GetRequiredService<IFirmwareUpdaterProcess>, provider.GetRequiredService<ICommandLineQueryDeviceMatcher>()));
            // Only the requested command type is registered, so GetRequiredService(commandType) in
            // Run can build it with its dependencies.
            if (commandType != null)
            {
                services.AddTransient(commandType);
            }

            return services;
        }

        /// <summary>
        /// Locks the file that the one firmware update running on this machine holds until it ends;
        /// null while another update holds it.
        /// </summary>
        private static FileStream LockUpdate()
        {
            try
            {
                // FileShare.None makes the open fail with IOException while another process holds
                // the file. OpenOrCreate creates it in the temp folder on first use, and it is
                // opened read-only.
                return new FileStream(Path.Combine(Path.GetTempPath(), "CydaZo.lock"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                // Only IOException counts as a held lock. Other errors, such as
                // UnauthorizedAccessException, propagate to Run's handler and become UnknownError.
                return null;
            }
        }

        /// <summary>
        /// Reads the second generic argument of the direct base class. For example,
        /// ListAttachedDevicesCommand derives from Command&lt;ExitCode,
        /// AttachedDeviceListSettings&gt;, so this yields AttachedDeviceListSettings.
        /// </summary>
        private static Type SettingsTypeOf(Type commandType) => commandType.BaseType.GetGenericArguments()[1];

        /// <summary>
        /// Needs an exact match with a single dash, ignoring case: -v and -Version match, but
        /// --version and /v do not.
        /// </summary>
        private static bool IsOption(string arg, params string[] names) =>
            names.Any(name => string.Equals(arg, "-" + name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Patterns are tried in order and also match derived types, so a subclass of a listed
        /// exception gets that code. Any exception not listed becomes UnknownError.
        /// </summary>
        private static ExitCode ToExitCode(Exception exception) => exception switch
        {
            DeviceInfoNotFoundException or FileNotFoundException or DirectoryNotFoundException => ExitCode.DeviceInfoXmlFileNotFound,
            InvalidDeviceInfoException or XmlException => ExitCode.DeviceInfoXmlFileSyntaxError,
            NoMatchingDeviceException => ExitCode.NoMatchingDeviceAttached,
            DeviceMatchingException => ExitCode.ConflictingDeviceIds,
            AmbiguousDeviceIdentificationException => ExitCode.AmbiguousDeviceIds,
            CannotOpenFirmwareFileException => ExitCode.CannotOpenFirmwareFile,
            FirmwareDoesNotMatchDeviceException => ExitCode.FirmwareFileDoesNotMatchDevice,
            CreateFirmwareUpdaterException => ExitCode.FailedToCreateFirmwareUpdater,
            HeadsetNotDockedException => ExitCode.HeadsetNotDocked,
            HeadsetNotConnectedException => ExitCode.HeadsetNotConnected,
            DfuDriverLoadingException => ExitCode.FailedToLoadDfuDriver,
            RegionNotFoundInBuildVectorException => ExitCode.RegionNotFoundInBuildVector,
            LanguageNotFoundInBuildVectorException => ExitCode.LanguageNotFoundInBuildVector,
            InvalidBuildVectorException => ExitCode.InvalidBuildVector,
            PreconditionsNotSatisfiedException => ExitCode.PreconditionsNotSatisfied,
            FailedToStartUpdateException => ExitCode.FailedToStartFwUpdate,
            FirmwareUpdateFailedException => ExitCode.FirmwareUpdateFailed,
            FirmwareAlreadyUpToDateException => ExitCode.FirmwareAlreadyUpToDate,
            DowngradeNotAllowedException => ExitCode.DowngradeNotAllowed,
            FirmwareUpdateNotSupportedInThisVersionException => ExitCode.FirmwareUpdateNotSupportedByThisVersion,
            BatteryTooLowForOtaUpdateException => ExitCode.BatteryLevelTooLowForOtaUpdate,
            OtaFwuNotSupportedException => ExitCode.FailedToCreateOtaFwUpdaterConnectUsbCable,
            FirmwareUpdateNotSupportedForDeviceException => ExitCode.FirmwareUpdateNotSupportedForThisDevice,
            FirmwareUpdateNotSupportedOnArmException => ExitCode.FirmwareUpdateNotSupportedOnArmProcessor,
            DeviceBusyException => ExitCode.DeviceBusy,
            ChargingCaseBatteryLevelTooLowException => ExitCode.ChargingCaseBatteryLevelTooLow,
            UnknownFirmwareUpdateProtocolException or NotImplementedException => ExitCode.UnsupportedProtocol,
            _ => ExitCode.UnknownError
        };

        /// <summary>
        /// The Description attribute of the exit code, which is its message.
        /// </summary>
        private static string Describe(ExitCode exitCode) =>
            typeof(ExitCode).GetField(exitCode.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? exitCode.ToString();
    }
}
