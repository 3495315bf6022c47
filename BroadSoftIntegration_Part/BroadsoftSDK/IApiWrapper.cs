using System;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    /// <summary>
    /// Wrapper for all API methods
    /// </summary>
    public interface IApiWrapper
    {
        event EventHandler<ApiWrapper.OnCallMuteStatusEventArgs> OnCallMuteStatusChange;
        event EventHandler<ApiWrapper.OnCallStatusEventArgs> OnCallStatusChange;
        event EventHandler OnConnected;
        event EventHandler OnDisconnected;
        event EventHandler<ApiWrapper.OnNewCallStatusEventArgs> OnNewCallStatusChange;
        event EventHandler<ApiWrapper.OnRegistrationStatusEventArgs> OnRegistrationStatusChange;
        event EventHandler OnSignedOut;

        /// <summary>
        /// Asks the softphone client to show its window; no local window handling takes place here.
        /// </summary>
        void BringInFocus();
        void HangupCall();
        void HoldCall(bool holdState);
        /// <summary>
        /// The number is URL-escaped before sending.
        /// </summary>
        void MakeCall(string number);
        void RequestAnswerCall();
        void MuteCall(bool mute);

        /// <summary>
        /// to start the wrapper
        /// </summary>
        /// <param name="data"> data to be sent as a part of connection request</param>
        void Start(string data);

        /// <summary>
        /// End the wrapper
        /// </summary>
        void Stop();

        /// <summary>
        /// Subscribes only to call events; mute, registration and sign-out notifications still go
        /// through the same socket handler.
        /// </summary>
        void SubscribeCallEvents();
    }
}
