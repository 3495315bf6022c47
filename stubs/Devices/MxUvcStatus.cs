// Stand-in for the native MxUvc camera firmware update library: the states it reports.
namespace MxUvcFwuWrapper
{
    /// <summary>
    /// The update's steps, in order, then how it ended.
    /// </summary>
    public enum Status
    {
        ConnectingToService,
        StartingUpdateProcess,
        StartedUpdate,
        FlashingImage,
        ImageFlashCompleted,
        VersionMismatch,
        ImageFileCorrupt,
        UndefinedError
    }
}
