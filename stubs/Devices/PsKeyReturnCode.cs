// Stand-in for the native PS-key library: the outcome of a write.
namespace BluecorePsKeyApi
{
    /// <summary>
    /// The outcome of a PS-key write.
    /// </summary>
    public enum ReturnCode
    {
        OK,
        DeviceNotFound
    }
}
