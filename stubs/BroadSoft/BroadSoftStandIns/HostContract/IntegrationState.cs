// Stand-in for the host program's contract assembly (SoftphoneIntegrationPartInterface):
// the connection state a part reports to the host.
namespace SoftphoneIntegrationPartInterface
{
    /// <summary>
    /// Whether a part is connected to its softphone, and the text the host shows the user. Two
    /// states are equal when both values are equal.
    /// </summary>
    public class IntegrationState
    {
        public IntegrationState(bool connected, string message)
        {
            Connected = connected;
            Message = message;
        }

        public bool Connected { get; }

        public string Message { get; }

        public override bool Equals(object obj)
        {
            var other = obj as IntegrationState;
            return other != null && other.Connected == Connected && other.Message == Message;
        }

        public override int GetHashCode()
        {
            return (Message ?? string.Empty).GetHashCode() ^ Connected.GetHashCode();
        }

        public override string ToString()
        {
            return Connected ? "connected" : "not connected: " + Message;
        }
    }
}
