// Stand-in for the native Sitel HID firmware update library: the memory an image is written to.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// The memory of the device an image is written to.
    /// </summary>
    public enum Target
    {
        TARGET_MAIN
    }
}
