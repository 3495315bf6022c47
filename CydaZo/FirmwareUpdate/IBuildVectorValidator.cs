namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Called before an update so that firmware built with different algorithms is rejected.
    /// </summary>
    public interface IBuildVectorValidator
    {
        /// <summary>
        /// Reads the build vector firmware file and compares it to the currently active build vector (checks 
        /// that the algorithms are the same).
        /// </summary>
        /// <param name="firmwareFile">The file to read the new build vector values from</param>
        void ValidateBuildVectorFile(string firmwareFile);
    }
}
