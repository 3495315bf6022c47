// Stand-in for the native Sitel HID firmware update library: its progress callback.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// Called with each state of a download or reboot and its percentage.
    /// </summary>
    public delegate void ProgressHandler(Status status, int percent);
}
