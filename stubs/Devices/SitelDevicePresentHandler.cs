// Stand-in for the native Sitel HID firmware update library: its callback for an opened device.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// Called once the opened device answers, telling whether a headset is attached to it.
    /// </summary>
    public delegate void DevicePresentHandler(bool headsetPresent);
}
