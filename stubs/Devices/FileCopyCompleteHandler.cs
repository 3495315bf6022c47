// Stand-in for the USB mass-storage copy library: the copy completion callback.
namespace MassStorageFirmwareUpdate
{
    /// <summary>
    /// Reports that the whole file is on the drive.
    /// </summary>
    public delegate void FileCopyCompleteHandler();
}
