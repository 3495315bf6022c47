/*
 * Adapts a WebSocketSharp socket to IWebSocketClient. Initialize creates the socket and forwards
 * its message, open and close events; Start connects and Stop closes. Initialize must run before
 * Start or Stop, because both use the socket it assigns.
 */
using System;
using WebSocketSharp;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    public class WebSocketClient : IWebSocketClient
    {
        private WebSocket webSocket;

        public event EventHandler<ReceivedMessageEventArgs> OnReceivedMessage;
        public event EventHandler OnConnectionSuccess;
        public event EventHandler OnConnectionBroken;

        /// <summary>
        /// Initialize initialization values
        /// </summary>
        /// <param name="wsUrl"> weblink </param>
        public void Initialize(string wsUrl)
        {
            webSocket = new WebSocket(wsUrl);

            webSocket.OnMessage += (sender, e) =>
            {
                OnReceivedMessage?.Invoke(this, new ReceivedMessageEventArgs(e.Data));
            };

            webSocket.OnOpen += (sender, e) =>
            {
                // Open and close are passed on with null EventArgs, so subscribers must not read
                // from e.
                OnConnectionSuccess?.Invoke(this, null);
            };

            webSocket.OnClose += (sender, e) =>
            {
                // ApiWrapper.StopClient unsubscribes before calling Stop, so a close it starts
                // does not reach its OnDisconnected.
                OnConnectionBroken?.Invoke(this, null);
            };
        }

        /// <summary>
        /// Starts connection process
        /// </summary>
        public void Start()
        {
            Log.Write("Starting WebSocketClient");
            try
            {
                // Connection errors are logged and swallowed, so Start reports nothing back to its
                // caller.
                webSocket.Connect();
            }
            catch (Exception e)
            {
                Log.Write("WebSocketClient - got an exception during connection: " + e.Message);
            }
        }

        /// <summary>
        /// Closes websocket connection
        /// </summary>
        public void Stop()
        {
            try
            {
                webSocket.Close();
            }
            catch (Exception e)
            {
                Log.Write("WebSocketClient- got an exception during disconnection: " + e.Message);
            }
        }
    }
}
