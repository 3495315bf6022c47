// Stand-in for the USB mass-storage copy library: the copy progress callback.
namespace MassStorageFirmwareUpdate
{
    /// <summary>
    /// Reports the percentage copied; setting cancel stops the copy.
    /// </summary>
    public delegate void FileCopyProgressHandler(double percentage, ref bool cancel);
}
