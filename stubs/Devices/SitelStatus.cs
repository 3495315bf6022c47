// Stand-in for the native Sitel HID firmware update library: the states and errors it reports.
namespace SitelHidFwuWrapper
{
    /// <summary>
    /// What the library reports through the progress handler.
    /// </summary>
    public enum Status
    {
        DOWNLOAD_STARTED,
        MEMORY_ERASING,
        MEMORY_WRITING,
        MEMORY_VERIFYING,
        DOWNLOAD_COMPLETE,
        ERROR_MODEL_NUMBER,
        ERROR_UPGRADE_NOT_ALLOWED,
        ERROR_HALT_FAIL,
        ERROR_UNDEFINED,
        ERROR_MEMCHECKSUM,
        ERROR_SYSTEM,
        ERROR_OUT_OF_MEMORY
    }
}
