using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    /// <summary>
    /// Wrapper for all API methods
    /// </summary>
    public class ApiWrapper : IApiWrapper
    {
        private const string DEFAULT_HttpApi_URL = "http://localhost.ucclient.net:5505";
        private const string DEFAULT_Websocket_URL = "ws://localhost.ucclient.net:5505/channel?session_id=";

        private IHttpClient httpApiClient;
        private IWebSocketClient webSocketClient;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler<OnRegistrationStatusEventArgs> OnRegistrationStatusChange;
        public event EventHandler<OnNewCallStatusEventArgs> OnNewCallStatusChange;
        public event EventHandler<OnCallStatusEventArgs> OnCallStatusChange;
        public event EventHandler<OnCallMuteStatusEventArgs> OnCallMuteStatusChange;
        public event EventHandler OnSignedOut;

        /// <summary>
        /// Event when registration status changes
        /// </summary>
        public class OnRegistrationStatusEventArgs : EventArgs
        {
            public OnRegistrationStatusEventArgs(bool isConnected)
            {
                IsConnected = isConnected;
            }

            public bool IsConnected { get; set; }
        }

        /// <summary>
        /// Event for change in new call status
        /// </summary>
        public class OnNewCallStatusEventArgs : EventArgs
        {
            public OnNewCallStatusEventArgs(uint contactId, string direction, string address)
            {
                ContactId = contactId;
                Direction = direction;
                Address = address;
            }

            public uint ContactId { get; set; }
            public string Direction { get; set; }
            public string Address { get; set; }
        }

        /// <summary>
        /// Event for change in the call status call state
        /// </summary>
        public class OnCallStatusEventArgs : EventArgs
        {
            public OnCallStatusEventArgs(uint contactId, string direction, string state, string address)
            {
                 ContactId = contactId;
                Direction = direction;
                State = state;
                Address = address;
            }

            public uint ContactId { get; set; }
            public string Direction { get; set; }
            public string State { get; set; }
            public string Address { get; set; }
        }

        /// <summary>
        /// Event for change in the call status call mute
        /// </summary>
        public class OnCallMuteStatusEventArgs : EventArgs
        {
            public OnCallMuteStatusEventArgs(bool mute)
            {
                Mute = mute;
            }

            public bool Mute { get; set; }
        }

        /// <summary>
        /// to start the wrapper
        /// </summary>
        /// <param name="data"> data to be sent as a part of connection request</param>
        public void Start(string data)
        {
            StartClient(data);
        }

        /// <summary>
        /// End the wrapper
        /// </summary>
        public void Stop()
        {
            StopClient();
        }

        /// <summary>
        /// request endpoint to show its window expanded
        /// </summary>
        public void BringInFocus()
        {
            API_ShowClientWindow();
        }

        /// <summary>
        /// request endpoint to answer the incoming call
        /// </summary>
        public void RequestAnswerCall()
        {
            API_AnswerCall();
        }

        /// <summary>
        /// request endpoint to hangup the current call
        /// </summary>
        public void HangupCall()
        {
            API_EndCall();
        }

        /// <summary>
        /// request the endpoint to hold / unhold the call
        /// </summary>
        /// <param name="holdState">hold state </param>
        public void HoldCall(bool holdState)
        {
            API_HoldUnholdCall(holdState);
        }

        /// <summary>
        /// request endpoint to mute the call
        /// </summary>
        /// <param name="mute">mute state</param>
        public void MuteCall(bool mute)
        {
            API_SetMute(mute);
        }
        /// <summary>
        /// request endpoint to subscribe to call events
        /// </summary>
        public void SubscribeCallEvents()
        {
            API_SubscribeEvents(nameof(MessageParser.ApiEventType.Calls));
        }

        /// <summary>
        /// request endpoint to make a call
        /// </summary>
        /// <param name="number"> number to be called </param>
        public void MakeCall(string number)
        {
            API_MakeCall(number);
        }

        /// <summary>
        /// Establish websocket connection to Broadsoft client
        /// </summary>
        /// <param name="data">data to send during connection</param>
        private void StartClient(string data)
        {
            // Tears down any previous socket first, so calling Start twice never leaves two
            // sockets delivering duplicate events.
            StopClient();

            Log.Write("Creating a http Api request to get sessionId");
            httpApiClient = new HttpClient();
            // Blocks on the HTTP connect; a WebException here is rethrown to the caller of Start,
            // so no socket is created when sign-in fails.
            httpApiClient.Connect(data, DEFAULT_HttpApi_URL);

            Log.Write("Creating a WebSocket API client");
            // The socket URL carries the session id; with an empty id there is no channel to join,
            // so only a log line is written and no events will arrive.
            if (!string.IsNullOrEmpty(httpApiClient.SessionId))
            {
                webSocketClient = new WebSocketClient();
                webSocketClient.Initialize(DEFAULT_Websocket_URL + httpApiClient.SessionId);
                // Handlers are attached before Start so an open or message raised during Connect
                // is not missed.
                webSocketClient.OnReceivedMessage += OnReceivedMessage;
                webSocketClient.OnConnectionSuccess += OnConnectionSuccess;
                webSocketClient.OnConnectionBroken += OnConnectionBroken;
                webSocketClient.Start();
            }
            else
            {
                Log.Write("Not able to create WebSocket connection as session Id is empty");
            }
        }

        /// <summary>
        /// Stop web socket connection to broadsoft client
        /// </summary>
        private void StopClient()
        {
            // Only runs when a socket exists; if the HTTP connect gave no session id,
            // httpApiClient stays set after Stop.
            if (webSocketClient != null)
            {
                Log.Write("Stopping the WebSocket API client");
                try
                {
                    // unregister the handlers
                    webSocketClient.OnReceivedMessage -= OnReceivedMessage;
                    webSocketClient.OnConnectionSuccess -= OnConnectionSuccess;
                    webSocketClient.OnConnectionBroken -= OnConnectionBroken;
                    webSocketClient.Stop();
                }
                catch (Exception e)
                {
                    Log.Write("exception while stopping the WebSocket API client- " + e.Message);
                }
                finally
                {
                    // Cleared in finally so a failed Close still leaves the wrapper ready for a
                    // fresh Start.
                    webSocketClient = null;
                    httpApiClient = null;
                }
            }
        }

        /// <summary>
        /// Send a message to the Softphone
        /// </summary>
        /// <param name="message">Message</param>
        private void SendMessage(string message)
        {
            // After Stop the HTTP client is null and commands are silently dropped.
            httpApiClient?.SendMessage(DEFAULT_HttpApi_URL, message);
        }

        /// <summary>
        /// Callback implementation for new websocket message received
        /// </summary>
        /// <param name="sender">Sender of websocket message</param>
        /// <param name="eventArgs">websocket message</param>
        private void OnReceivedMessage(object sender, ReceivedMessageEventArgs eventArgs)
        {
            ParseIncomingMessage(eventArgs.Message);
        }

        /// <summary>
        /// Callback received when websocket connection is established
        /// </summary>
        /// <param name="sender">Sender of connection success event</param>
        /// /// <param name="e">empty event</param>
        private void OnConnectionSuccess(object sender, EventArgs e)
        {
            // Raised on the websocket library's thread, not the UI thread.
            OnConnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Callback received when websocket connection is broken 
        /// </summary>
        /// <param name="sender">Sender of connection broken event</param>
        /// <param name="e">empty event</param>
        private void OnConnectionBroken(object sender, EventArgs e)
        {
            OnDisconnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Parse incoming Json message 
        /// </summary>
        /// <param name="message">Json message received</param>
        private void ParseIncomingMessage(string message)
        {
            //{ "notification":{ "event":"registration","parameters":{ "accepted":true}}}
            //{ "request":{ "id":"xxx","type":"response","command":"GetCallState","parameters":{ "address":"1010","content":"medium","contact_id": 0,"direction":"outgoing","remote_name":"...","state":"open","time_active_timestamp":1619591316560,"time_in_state":10,"time_start_timestamp":1619590530719,"time_state_start_timestamp":1619591316640,"type":"sip"}}}
            //{ "notification":{ "event":"CallState","parameters":{ "address":"1010","contact_id":2,"direction":"incoming","state":"ringing","type":"sip"}}}

            var jsonMessage = JsonConvert.DeserializeObject<MessageParser.EventsNotification>(message);
            // Responses to requests and unparsable shapes have no notification and are ignored; a
            // message that is not JSON at all throws from DeserializeObject.
            if (jsonMessage?.Notification == null)
            {
                return;
            }
            // Event names are compared case-sensitively, e.g. "registration" is lower case but
            // "CallState" is not.
            switch (jsonMessage.Notification.Event)
            {
                case MessageParser.EventNotificationConstants.Registration:
                    {
                        HandleRegistrationStatus(jsonMessage.Notification.Parameters);
                        break;
                    }
                case MessageParser.EventNotificationConstants.CallState:
                    {
                        HandleCallStateStatus(jsonMessage.Notification.Parameters);
                        break;
                    }
                case MessageParser.EventNotificationConstants.CallMuteState:
                    {
                        HandleCallMuteState(jsonMessage.Notification.Parameters);
                        break;
                    }
                case MessageParser.EventNotificationConstants.NewCall:
                    {
                        HandleNewCallState(jsonMessage.Notification.Parameters);
                        break;
                    }
                case MessageParser.EventNotificationConstants.SignedOut:
                    {
                        HandleSignedOut();
                        break;
                    }
                // Other known events such as Presence or SubscribedEvents are deliberately
                // ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// handle registration status message
        /// </summary>
        /// <param name="parameters">hash table containing registration status related info (whether accepted)</param>
        private void HandleRegistrationStatus(System.Collections.Hashtable parameters)
        {
            // Throws if "accepted" is missing or not a JSON boolean, since the unboxing cast needs
            // a bool.
            var accepted = (bool)parameters[MessageParser.ApiConstants.RegistrationStatus.Accepted];
            OnRegistrationStatusChange?.Invoke(this, new OnRegistrationStatusEventArgs(accepted));

        }

        /// <summary>
        /// handle new call status message
        /// </summary>
        /// <param name="parameters">hash table containing new call status related info (direction, device type, address, contactId etc) </param>
        private void HandleNewCallState(System.Collections.Hashtable parameters)
        {
            // The type value is read but not passed on in the event args.
            var direction = (string)parameters[MessageParser.ApiConstants.NewCallStatus.Direction];
            var type = (string)parameters[MessageParser.ApiConstants.NewCallStatus.Type];
            var address = (string)parameters[MessageParser.ApiConstants.NewCallStatus.Address];
            // Convert.ToUInt32 turns a missing contact_id into 0 and throws on a negative value.
            var contactId = Convert.ToUInt32(parameters[MessageParser.ApiConstants.NewCallStatus.ContactId]);
            OnNewCallStatusChange?.Invoke(this, new OnNewCallStatusEventArgs(contactId, direction, address));

        }

        /// <summary>
        /// handle call status message
        /// </summary>
        /// <param name="parameters">hash table containing call mute status related info (whether muted</param>
        private void HandleCallMuteState(System.Collections.Hashtable parameters)
        {
            // Throws if "muted" is missing or not a boolean.
            var mute = (bool)parameters[MessageParser.ApiConstants.CallMuteStateStatus.Muted];
            OnCallMuteStatusChange?.Invoke(this, new OnCallMuteStatusEventArgs(mute));
        }

        /// <summary>
        /// handle call status message
        /// </summary>
        /// <param name="parameters">hash table containing call call related info (direction, device type,state,contactId, address etc)</param>
        private void HandleCallStateStatus(System.Collections.Hashtable parameters)
        {
            // The string casts yield null for a missing key and throw if the value is not a
            // string.
            var direction = (string)parameters[MessageParser.ApiConstants.CallStateStatus.Direction];//incoming,outgoing
            var state = (string)parameters[MessageParser.ApiConstants.CallStateStatus.State];//ringing,open,closed,onhold
            var type = (string)parameters[MessageParser.ApiConstants.CallStateStatus.Type];//sip
            var address = (string)parameters[MessageParser.ApiConstants.CallStateStatus.Address];
            // A missing contact_id becomes 0, which is also a valid id, so the two cannot be told
            // apart.
            var contactId = Convert.ToUInt32(parameters[MessageParser.ApiConstants.CallStateStatus.ContactId]);
            OnCallStatusChange?.Invoke(this, new OnCallStatusEventArgs(contactId, direction, state, address));

        }

        /// <summary>
        /// handle sign out message
        /// </summary>
        private void HandleSignedOut()
        {
            OnSignedOut?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// API method to initiate call.
        /// </summary>
        /// <param name="number">Phone number to make a call</param>
        private void API_MakeCall(string number)
        {
            // Escaped so characters such as '&' or '+' in the number cannot split the cmd query
            // string.
            var num = Uri.EscapeDataString(number);
            // Example: "+1 555" is sent as StartCommunication&addr=%2B1%20555&type=VoIPCall.
            var message = "StartCommunication" + "&addr=" + num + "&type=VoIPCall";
            SendMessage(message);
        }

        /// <summary>
        /// API to subscribe to events.
        /// </summary>
        /// <param name="subscribeEvent">Events to be subscribed</param>
        private void API_SubscribeEvents(string subscribeEvent)
        {
            //Expected format is “Events=EventA, EventB" , already escaped
            var message = "SubscribeEvents" + "&events=" + subscribeEvent;
            SendMessage(message);
        }


        /// <summary>
        /// API method to show the ucc window on the broadsoft client
        /// </summary>
        private void API_ShowClientWindow()
        {
            var message = "ShowClientWindow";
            SendMessage(message);
        }

        /// <summary>
        /// API method to answer the call on the broadsoft client
        /// </summary>
        private void API_AnswerCall()
        {
            var message = "CallAnswer";
            SendMessage(message);
        }

        /// <summary>
        /// API method to end the call on the broadsoft client
        /// </summary>
        private void API_EndCall()
        {
            var message = "CallHangup";
            SendMessage(message);
        }

        /// <summary>
        /// API method to hold or unhold the call on the broadsoft client
        /// </summary>
        /// <param name="holdState">state of call hold on the endpoint to be set </param>
        private void API_HoldUnholdCall(bool holdState)
        {
            // The bool is sent as a digit: true gives hold=1, false gives hold=0.
            var message = "CallHold&hold=" + Convert.ToInt16(holdState);
            SendMessage(message);
        }

        /// <summary>
        /// API method to mute or unmute the call on the broadsoft client
        /// </summary>
        /// <param name="mute">state of call mute on the endpoint to be set </param>
        private void API_SetMute(bool mute)
        {
            // true gives mute=1, false gives mute=0.
            var message = "CallMute&mute=" + Convert.ToInt16(mute);
            SendMessage(message);
        }
    }
}
