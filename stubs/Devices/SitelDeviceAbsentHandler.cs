// Stand-in for the native Sitel HID firmware update library: its callback for a lost device.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// Called when the opened device is gone while an image is written.
    /// </summary>
    public delegate void DeviceAbsentHandler();
}
