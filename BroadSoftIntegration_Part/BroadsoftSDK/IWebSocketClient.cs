using System;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    /// <summary>
    /// Event for new websocket message received
    /// </summary>
    public class ReceivedMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message holds the raw text frame, expected to be JSON.
        /// </summary>
        public ReceivedMessageEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; private set; }
    }

    /// <summary>
    /// communication with broadsoft end points over websockets
    /// </summary>
    public interface IWebSocketClient
    {
        /// <summary>
        /// Fires on any close, including one started by Stop.
        /// </summary>
        event EventHandler OnConnectionBroken;
        event EventHandler OnConnectionSuccess;
        event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;

        /// <summary>
        /// Initialize IWebSocketClient 
        /// </summary>
        /// <param name="url">url to be used for websocket connection</param>
        void Initialize(string url);
        /// <summary>
        /// Initialize must be called before Start or Stop, which use the socket it creates.
        /// </summary>
        void Start();
        void Stop();
    }
}
