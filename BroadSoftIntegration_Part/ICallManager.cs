using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelephonyApi;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// Methods prefixed FromHeadset come from device buttons; FromSoftphone methods report events
    /// raised by the softphone.
    /// </summary>
    public interface ICallManager : IDisposable
    {
        /// <summary>
        /// The softphone will starts and connects to the headset by calling this method.
        /// The headset controls how often this is done depending on if the softphone is an software and which kind of media the softphone use (usb, Bluetooth, analogue etc).
        /// </summary>
        ISoftphone Softphone { get; set; }
        /// <summary>
        /// The call list the headset and softphone paths both read and update.
        /// </summary>
        ICalls Calls { get; }
        ITelephonyDevice Headset { get; set; }
        /// <summary>
        /// Set the headset display as on delegate by the CallManager
        /// </summary>
        bool IsDeviceBusy { get;}
        bool IsDeviceIdleBusy { get;}
        /// <summary>
        /// request/set headset to create delegate with presence capability
        /// </summary>
        bool SetPresenceEnabled { get; set; }

        void Dispose(bool disposing);

        /// <summary>
        /// Request an alarm to be alerted
        /// </summary>
        void FromHeadsetFireAlarm();

        /// <summary>
        /// This flash event is specific for Teams, where it must be possible for the headset do a hold, start a new call and then join/merge the two calls using the headset “flash” button.
        /// This event is only fired from the headset when the softphone isn’t a CIoT softphone. Will be used once IApplicationConnectivity.AppUpdateTransfer is implemented completely.
        /// </summary>
        void FromHeadsetFlash();

        /// <summary>
        /// Receiving this notice will notify UCC that the hook switch off/on events has been activated in the headset.
        /// The notification to this event depends on both the “On/Off hook force” and "Call connect config change“ procedeur. 
        /// </summary>
        /// <param name="offHook">When True the hook switch is Off (hook force), when False the hook switch is On (under hook force)</param>
        void FromHeadsetHookSwitch(bool offHook);

        /// <summary>
        /// Call when the headset IdleBusy state has been changed
        /// </summary>
        /// <param name="idleBusy"> True when the headset has received a Idle call state,
        /// False when the headset has received a Busy call state (Busy Out, Busy On Hold, Busy Tone or Busy Other States)</param>
        void FromHeadsetIdleBusyChanged(bool idleBusy);

        /// <summary>
        /// Request to be notified when the headset phone busy state has been changed.
        /// </summary>
        /// <param name="lineBusy">When True the headset has a phone state other that Idle (This could be Busy Out, Busy On Hold, Busy Tone or Busy Other).
        /// When False, the headset is in phone Idle state.
        /// </param>
        void FromHeadsetLineBusyChanged(bool lineBusy);

        /// <summary>
        /// Receiving this notice will notify UCC that the microphone mute button has been activated in the headset
        /// </summary>
        void FromHeadsetMicrophoneMute();

        /// <summary>
        /// Receiving this notice will notify UCC that a key has been activated in the clear button in the headset telephone keypad.
        /// </summary>
        /// <param name="keyPressed">True when the clear button has been pressed otherwise false.</param>
        void FromHeadsetPhoneKeyClear(bool keyPressed);

        /// <summary>
        /// Receiving this notice will notify UCC that a key has been pressed in the headset telephone keypad
        /// </summary>
        /// <param name="key">The digit (0-9, * and #) that is pressed</param>
        /// <param name="keyPressed">True when the key is pressed otherwise false.</param>
        void FromHeadsetPhoneKeyNumber(char key, bool keyPressed);

        /// <summary>
        /// Request to start a softphone call using the headset Redial.
        /// </summary>
        void FromHeadsetRedial();

        /// <summary>
        /// Request to end a call using the headset end call button.
        /// </summary>
        void FromHeadsetRejectCall();

        /// <summary>
        /// Receiving this notice will notify UCC that a call has ended in the Softphone
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void FromSoftphoneCallEnded(string callId);

        /// <summary>
        ///  Receiving this notice will notify UCC that a call is in progress in the Softphone.
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void FromSoftphoneCallInProgress(string callId);

        /// <summary>
        /// Receiving this notice will notify UCC that a call has been hold in the Softphone.
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void FromSoftphoneCallOnHold(string callId);

        /// <summary>
        /// Receiving this notice will notify UCC that a call has resume in the Softphone.
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method.</param>
        void FromSoftphoneCallResumed(string callId);

        /// <summary>
        /// Receiving this notice will notify UCC that there’s an incoming call to the Softphone
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method. Could be null if there is no client provided call Id</param>
        /// <param name="callerId">Caller Id information</param>
        /// <param name="conferenceId">Conference id ID of the coference this call is part of</param>
        void FromSoftphoneIncomingCall(string callId, string callerId, string conferenceId = null);

        /// <summary>
        /// Receiving this notice will notify UCC of the current microphone mute/unmute state in the Softphone.
        /// This event will only be received when it is triggered by the Softphone. In other words, notice is sent to UCC only if it is 
        /// triggered from the softphone microphone mute/unmute button and not when it is triggered from UCC. 
        /// If the microphone mute/unmute state is changed from UCC, it is UCC’s responsibility to update its own microphone mute/unmute state in the headset. 
        /// The notice must be sent when the user activates the microphone mute/unmute button in the Softphone.
        /// </summary>
        /// <param name="mute">True when the microphone is muted otherwise false</param>
        void FromSoftphoneMicrophoneMute(bool mute);

        /// <summary>
        /// Receiving this notice will notify UCC that there’s an outgoing call to the Softphone
        /// </summary>
        /// <param name="callId">the client call id returned from the PlaceCall method. Could be null if there is no client provided call Id.</param>
        /// <param name="callerId">Display Name,Telephone Number</param>
        /// <param name="conferenceId">Conference ID of the coference this call is part of</param>
        void FromSoftphoneOutgoingCall(string callId, string callerId, string conferenceId = null);

        /// <summary>
        /// Receiving this notice will notify UCC that SignOut has happened on the Softphone.
        /// </summary>
        void FromSoftphoneSignOut();

        /// <summary>
        /// To turn on and turn off the busy light on the headset.
        /// </summary>
        /// <param name="state">True to turn on and false to turn off the busy light</param>
        void SetBusyLight(bool state);
    }
}
