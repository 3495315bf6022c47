/*
 * Checks whether a firmware package may be installed by this application's version before an
 * update goes on. ValidateBuildVectorFile decides by file extension whether to check at all, then
 * LoadBuildVector reads the vector. LoadBuildVector logs each load failure and rethrows it as
 * InvalidBuildVectorException for XML errors or CannotOpenFirmwareFileException for anything else.
 * A required minimum version above the application's own ends in one of two exceptions.
 */
using CydaZo.Helpers;
using CytaDor.DeviceApis.FwBuildVectorReader;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace CydaZo.FirmwareUpdate
{
    public class BuildVectorValidator : IBuildVectorValidator
    {
        /// <summary>
        /// Used only to log load failures before they are rethrown.
        /// </summary>
        private readonly ILogger logger;

        public BuildVectorValidator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Only .zip packages carry a build vector; any other file passes without checks.
        /// </summary>
        public void ValidateBuildVectorFile(string firmwareFile)
        {
            // The comparison ignores case, so ".ZIP" also qualifies; a null path throws here.
            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                var buildVector = LoadBuildVector(firmwareFile);
                // Rejects a package whose required minimum app version is above this application's
                // own version.
                if (buildVector.MinFwuAppVersionWindows != null &&
                    buildVector.MinFwuAppVersionWindows.CompareTo(new Version(ApplicationInfo.Version)) > 0)
                {
                    if (buildVector.MinFwuAppVersionWindows.CompareTo(new Version(999, 999, 999, 999)) == 0)
                    {
                        throw new FirmwareUpdateNotSupportedForDeviceException();
                    }
                    throw new FirmwareUpdateNotSupportedInThisVersionException(buildVector.MinFwuAppVersionWindows);
                }
            }
        }

        private FirmwareBuildVector LoadBuildVector(string firmwareFile)
        {
            try
            {
                // Packages are extracted into a fixed folder under the system temp directory.
                var tempDir = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles");
                return BuildVectorReader.Load(firmwareFile, tempDir);
            }
            catch (System.Xml.XmlException exception)
            {
                logger.LogError(exception, "The build vector is invalid.");
                // The XmlException is kept as the inner cause. This more specific catch must stay
                // above the general one.
                throw new InvalidBuildVectorException(exception);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Could not load the build vector.");
                // Only the message text is passed on; the full exception survives only in the log
                // entry.
                throw new CannotOpenFirmwareFileException($"BuildVector load exception: {exception.Message}");
            }
        }
    }
}
