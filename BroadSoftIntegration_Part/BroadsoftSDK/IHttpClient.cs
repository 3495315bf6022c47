/*
 * Contract for obtaining a session id and then sending commands with it.
 */
namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    public interface IHttpClient
    {
        string SessionId { get; }
        void Connect(string data, string url);
        void SendMessage(string url, string message);

    }
}
