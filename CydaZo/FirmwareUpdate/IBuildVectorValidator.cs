namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Called before an update so that firmware that needs a newer version of this tool is rejected.
    /// </summary>
    public interface IBuildVectorValidator
    {
        /// <summary>
        /// Reads the build vector of the firmware file and checks that this tool's version is at least the
        /// minimum version the build vector asks for.
        /// </summary>
        /// <param name="firmwareFile">The file to read the new build vector values from</param>
        void ValidateBuildVectorFile(string firmwareFile);
    }
}
