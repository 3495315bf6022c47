using System;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// Call ids in this interface are strings assigned when the call is placed.
    /// </summary>
    public interface ISoftphone : IDisposable
    {

        /// <summary>
        /// An instance of a ICallManager class that manages call state
        /// </summary>
        ICallManager CallManager { get; set; }

        /// <summary>
        /// notifies UCC of audio device change
        /// </summary>
        /// <param name="name"> device name </param>
        void AudioDeviceChanged(string name);


        /// <summary>
        /// notifies UCC of call control device change 
        /// </summary>
        /// <param name="usbDevicePath">the callcontrol device path</param>
        /// <param name="device">device name</param>
        void CallControlDeviceChanged(string usbDevicePath, string device);

        /// <summary>
        /// requesting the softphone to accept an incoming call
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void AcceptCall(string callId);

        /// <summary>
        /// request softphone to expand its UI window
        /// </summary>
        void BringInFocus();

        /// <summary>
        /// Connect to the Softphone via the AddIn Socket
        /// </summary>
        void Connect();

        /// <summary>
        /// Request the softphone to start a call with a specified contact number. This method is called when the Dial button is hit on the headset call control.
        /// </summary>
        /// <param name="number">the string is a sequence of digits to dial, not necessarily a complete number.</param>
        void Dial(string number);

        /// <summary>
        /// Disconnect from the Softphone's AddIn Socket.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Implementation of IDisposable
        /// </summary>
        /// <param name="disposing">was the object earlier disposed</param>
        void Dispose(bool disposing);

        /// <summary>
        /// requesting the softphone to reject an incoming call
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void EndCall(string callId);

        /// <summary>
        /// Request Softphone to hold a call. If the call is already on hold, the click is ignored.
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void SetCallOnHold(string callId);

        /// <summary>
        /// Request Softphone to microphone mute or unmute.
        /// </summary>
        /// <param name="muted">If true then microphone should be muted; if false then microphone should unmuted.</param>
        void SetMicrophoneMute(bool muted);

        /// <summary>
        /// Update softphone presence through broadsoft API
        /// </summary>
        /// <param name="inActiveCall">next presence given presence inActiveCall</param>
        void UpdatePresence(bool inActiveCall);

        /// <summary>
        /// utilize state of device (free or not at user desktop) to determine the presence
        /// </summary>
        /// <param name="idleBusy">receive true if free, false if workstation state is not free</param>
        void UpdatePresenceForIdleBusy(bool idleBusy);

        /// <summary>
        /// Resume a held call
        /// </summary>
        /// <param name="callId">call to be resumed</param>
        void ResumeHeldCall(string callId);

        /// <summary>
        /// reject an incoming call
        /// </summary>
        /// <param name="callId">the call id to reject</param>
        void RejectCall(string callId);

        /// <summary>
        /// respond back to softphone wrapper about its readiness based on signal toggle from client
        /// </summary>
        void UpdatePresenceBasedOnSoftphoneAvailability();

        /// <summary>
        /// when default device from the USB changes
        /// </summary>
        /// <param name="deviceId">the device on which some action is required</param>
        void SetActiveDeviceOnSoftphone(string deviceId);
    }
}
