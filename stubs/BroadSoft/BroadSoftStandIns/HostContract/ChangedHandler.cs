// Stand-in for the host program's contract assembly (SoftphoneIntegrationPartInterface):
// the handler type of ISoftphoneIntegrationPart.ExceptionFromWorkerThread.
namespace SoftphoneIntegrationPartInterface
{
    /// <summary>
    /// Reports a changed value (for example an exception from a part's worker thread) to the host.
    /// </summary>
    public delegate void ChangedHandler<T>(object sender, T value);
}
