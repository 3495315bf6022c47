// Stand-in for the USB mass-storage copy library: a drive a file is copied to.
namespace MassStorageFirmwareUpdate
{
    /// <summary>
    /// A USB mass-storage drive of a device.
    /// </summary>
    public interface IMassStorageDevice
    {
        event FileCopyProgressHandler OnFileCopyProgressChanged;

        event FileCopyCompleteHandler OnFileCopyComplete;

        /// <summary>
        /// Copies the file to the drive's root under the target name, reporting progress, then
        /// completion.
        /// </summary>
        void CopyToDrive(string sourceFile, string targetFilename);
    }
}
