// Stand-in for the native MxUvc camera firmware update library: its progress callback.
namespace MxUvcFwuWrapper
{
    /// <summary>
    /// Reports a state and the percentage done.
    /// </summary>
    public delegate void ProgressHandler(Status status, int percent);
}
