/*
 * Connects a headset device to a softphone by keeping a list of calls, each with a state, in
 * Calls. Headset events (hook switch, flash, keypad, redial, reject, mute) send commands to the
 * softphone and mark the affected calls with pending states. Softphone events then confirm those
 * states and set the device's hook, ringer, hold indicator, caller id and lock to match. The
 * device is locked when an incoming or outgoing call is placed, and is unmuted and unlocked when
 * the last call ends. Keypad digits, the redial number, the mute flag and two one-shot timers are
 * shared across the handlers: one timer delays going on-hook, the other marks a short window after
 * an on-hook.
 */
using System;
using System.Threading;
using TelephonyApi;
using System.Linq;
using System.Runtime.Remoting.Contexts;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// Every call into this object is serialized by the remoting Synchronization context;
    /// lockObject additionally guards the call list and device commands inside handlers and the
    /// delayed on-hook, while the off-hook window's timer callback touches its flag without it.
    /// </summary>
    [Synchronization]
    public class CallManager : ICallManager, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Length of the window opened when the user goes on-hook with a call in progress while
        /// another call is on local hold. While it is open, FromSoftphoneCallEnded arms the delayed
        /// on-hook instead of going on-hook at once.
        /// </summary>
        private const int OFF_HOOK_EVENT_TIMEOUT_MS = 200;
        /// <summary>
        /// Delay before SetOnHookDelayed puts the device on-hook. It is armed when a call ends
        /// inside the off-hook window, or when a call is held and no other call counts as active.
        /// Outgoing calls, the hook switch and in-progress events cancel it.
        /// </summary>
        private const int ON_HOOK_DELAY_MS = 400;
        /// <summary>
        /// Both timers are created disarmed (Timeout.Infinite) and act as one-shots. Change arms
        /// them with a due time and no period, and Timeout.Infinite cancels a pending shot.
        /// </summary>
        private readonly Timer offHookEventWindowTimer;
        private readonly Timer onHookTimer;
        private bool disposed = false;
        private bool muted;
        /// <summary>
        /// Set by an on-hook while a call is in progress and another is held. It is cleared by the
        /// window timer or by the next off-hook. FromSoftphoneCallEnded reads it to decide between
        /// an immediate and a delayed on-hook.
        /// </summary>
        private bool offHookEventWindowOpen;
        /// <summary>
        /// Number dialled by FromHeadsetRedial. It is updated from the cleaned keypad digits on an
        /// off-hook dial, from the callerId of every outgoing call that has one, and when a pending
        /// redial fires.
        /// </summary>
        private string redialNumber;
        /// <summary>
        /// When true, the next hold confirmation that leaves no call in OnHoldPending dials
        /// currentPhoneKeys and clears this flag. Replacing the headset also clears it.
        /// </summary>
        private bool redialPending;
        /// <summary>
        /// Keypad digits collected on key release. Clear removes the last digit and an off-hook
        /// dials the digits. They are reset by flash, on-hook, a call going in progress and removal
        /// of the headset.
        /// </summary>
        private string currentPhoneKeys = "";

        #endregion

        #region Properties

        /// <summary>
        /// Single call list shared by every handler. Call states move from
        /// IncomingRing/OutgoingRing through the pending states to InProgress, OnLocalHold or
        /// FinishPending, and are mostly changed under lockObject.
        /// </summary>
        public ICalls Calls { get; }
        private readonly object lockObject = new object();

        /// <summary>
        /// Both references may be null; most handlers return early or skip device updates in that
        /// case.
        /// </summary>
        private ITelephonyDevice headset;
        private ISoftphone softphone;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts unmuted with an empty call list; the timer callbacks do nothing until a handler
        /// arms a timer.
        /// </summary>
        public CallManager()
        {
            muted = false;
            onHookTimer = new Timer(SetOnHookDelayed, null, Timeout.Infinite, Timeout.Infinite);
            offHookEventWindowTimer = new Timer(OffHookEventWindowExpired, null, Timeout.Infinite, Timeout.Infinite);
            Calls = new Calls();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// True while a call should keep the device off-hook: in progress, about to be in progress,
        /// or ringing out. Held calls count only when the headset lacks hold support or is null.
        /// Example: with one call OnLocalHold and nothing else, a headset with hold support gives
        /// false, so the device may go on-hook; without hold support it gives true and the device
        /// stays off-hook.
        /// </summary>
        private bool AnyCallsActive()
        {
            bool active = Calls.Any(CallState.InProgress);
            bool inTransition = Calls.Any(CallState.InProgressPending) || Calls.Any(CallState.IncomingRingInProgressPending);
            bool dialling = Calls.Any(CallState.OutgoingRing);
            bool haveHeldCalls = Calls.Any(CallState.OnLocalHold);
            if (Headset != null && Headset.IsCallOnHoldSupported)
            {
                return active || inTransition || dialling;
            }
            else
            {
                return active || inTransition || dialling || haveHeldCalls;
            }
        }

        /// <summary>
        /// Callback of the window timer. It disarms the timer so the window closes once, and resets
        /// the flag so later call endings go on-hook without delay.
        /// </summary>
        private void OffHookEventWindowExpired(object state)
        {
            offHookEventWindowTimer.Change(Timeout.Infinite, Timeout.Infinite);
            offHookEventWindowOpen = false;
            Log.Write("CallManager.OffHookEventWindowExpired Off-hook event window closed");
        }

        /// <summary>
        /// Runs on a timer thread after ON_HOOK_DELAY_MS. Hook state is only changed while the
        /// device is still locked; if the lock was released meanwhile the device is left alone.
        /// It takes lockObject like the handlers, and leaves the hook alone once a call has become
        /// active, because Change cannot stop a callback that has already started.
        /// </summary>
        private void SetOnHookDelayed(object state)
        {
            lock (lockObject)
            {
                onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (Headset != null && !AnyCallsActive())
                {
                    if (Headset.IsLocked)
                    {
                        Log.Write("CallManager.SetOnHookDelayed Setting hook switch = false delayed");
                        Headset.SetHookState(false);
                    }
                    else
                    {
                        Log.Write("CallManager.SetOnHookDelayed : Device not locked!");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the keypad digits with the character that follows each '+' left out. Example:
        /// "+12" goes to "+2", and "1+23" goes to "1+3". In "++5" the second '+' is skipped and
        /// also sets the flag again, so "5" is dropped and the result is "+". An empty buffer gives
        /// "".
        /// </summary>
        private string SpeedDialCleanup()
        {
            if (currentPhoneKeys.Length > 0)
            {
                string cleanedNumber = "";
                bool previousPlus = false;
                foreach (char c in currentPhoneKeys)
                {
                    if (!previousPlus)
                        cleanedNumber += c.ToString();
                    previousPlus = c == '+';
                }

                return cleanedNumber;
            }
            return "";
        }

        #endregion

        /// <summary>
        /// Changes the busylight only with presence enabled, busylight support and a state that
        /// differs from the current one. If the device is not already locked, it is locked just for
        /// this change and then unlocked. When Lock fails nothing is changed, and any exception is
        /// logged and swallowed.
        /// </summary>
        public void SetBusyLight(bool state)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write($"CallManager.SetBusylight state={state}");
                    if (Headset != null && SetPresenceEnabled && Headset.IsSetBusylightSupported)
                    {
                        if (Headset.IsBusylightOn != state)
                        {
                            if (Headset.IsLocked)
                            {
                                Headset.SetBusylightState(state);
                            }
                            else
                            {
                                if (Headset.Lock())
                                {
                                    Headset.SetBusylightState(state);
                                    Headset.Unlock();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.SetBusylightState ", e);
            }
        }

        #region Softphone event handlers

        /// <summary>
        /// Reads the fire-alarm number stored on the device, brings the softphone to the front and
        /// dials it. An empty or missing number does nothing.
        /// </summary>
        public void FromHeadsetFireAlarm()
        {
            try
            {
                Log.Write("CallManager.FromHeadsetFireAlarm");
                if (Headset != null && softphone != null)
                {
                    lock (lockObject)
                    {
                        var fireAlarmNumber = Headset.GetPhoneNumber(PhoneNumberId.FireAlarmNumber);
                        if (!string.IsNullOrEmpty(fireAlarmNumber))
                        {
                            softphone.BringInFocus();
                            softphone.Dial(fireAlarmNumber);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetFireAlarm", e);
            }
        }

        /// <summary>
        /// Swaps calls with one press. The call in progress, or every call of its conference, is
        /// put on hold unless the far end holds it. Then a ringing call is accepted, or else the
        /// next held call (or its whole conference) is resumed. States are set to pending values
        /// until the softphone confirms.
        /// </summary>
        public void FromHeadsetFlash()
        {
            try
            {
                if (softphone == null)
                {
                    return;
                }
                Log.Write("CallManager.FromHeadsetFlash");
                lock (lockObject)
                {
                    // A flash abandons any partly typed number, so an off-hook after it dials
                    // nothing.
                    currentPhoneKeys = "";
                    var callInProgress = Calls.FindCall(CallState.InProgress);
                    var incomingCallRinging = Calls.FindCall(CallState.IncomingRing);
                    var callOnHold = Calls.GetNextOnHoldCall();
                    Log.Write($"CallManager.FromHeadsetFlash callInProgress={callInProgress} incomingCallRinging={incomingCallRinging} callOnHold={callOnHold}");
                    // A call the far end has on hold is left as it is; only its ringing or held
                    // counterpart is handled.
                    if (callInProgress != null && !callInProgress.OnRemotehold)
                    {
                        if (string.IsNullOrEmpty(callInProgress.ConferenceId))
                        {
                            Log.Write($"CallManager.FromHeadsetFlash putting current call ({callInProgress.CallId}) on hold");
                            softphone.SetCallOnHold(callInProgress.CallId);
                            callInProgress.CallState = CallState.OnHoldPending;
                        }
                        else
                        {
                            var conferenceCalls = Calls.GetConferenceCalls(callInProgress.ConferenceId);
                            foreach (var conferenceCall in conferenceCalls)
                            {
                                Log.Write($"CallManager.FromHeadsetFlash putting current call ({conferenceCall.CallId}) on hold");
                                softphone.SetCallOnHold(conferenceCall.CallId);
                                conferenceCall.CallState = CallState.OnHoldPending;
                            }
                        }
                    }
                    // Runs even when a call was just put on hold, so hold plus accept happens in
                    // one press; a ringing call takes priority over resuming.
                    if (incomingCallRinging != null)
                    {
                        Log.Write($"CallManager.FromHeadsetFlash accepting call ({incomingCallRinging.CallId}) ");
                        softphone.AcceptCall(incomingCallRinging.CallId);
                        incomingCallRinging.CallState = CallState.IncomingRingInProgressPending;
                    }
                    else if (callOnHold != null)
                    {
                        Log.Write("CallManager.FromHeadsetFlash resuming held call");
                        if (string.IsNullOrEmpty(callOnHold.ConferenceId))
                        {
                            softphone.ResumeHeldCall(callOnHold.CallId);
                            Calls.SetCallState(callOnHold.CallId, CallState.InProgressPending);
                        }
                        else
                        {
                            var conferenceCalls = Calls.GetConferenceCalls(callOnHold.ConferenceId);
                            foreach (var conferenceCall in conferenceCalls)
                            {
                                softphone.ResumeHeldCall(conferenceCall.CallId);
                                Calls.SetCallState(conferenceCall.CallId, CallState.InProgressPending);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetFlash", e);
            }
        }

        /// <summary>
        /// Every hook change first cancels a pending delayed on-hook, so a quick on-off press does
        /// not drop the line. Off-hook answers a ringing call, or dials the typed digits. On-hook
        /// is ignored while any call rings; otherwise it ends every call except held ones.
        /// </summary>
        public void FromHeadsetHookSwitch(bool offHook)
        {
            try
            {
                if (softphone == null)
                {
                    return;
                }
                Log.Write("CallManager.FromHeadsetHookSwitch - offHook = " + offHook);
                onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (offHook)
                {
                    // A real off-hook makes the window pointless, so call endings after this go
                    // on-hook directly.
                    offHookEventWindowOpen = false;
                    var incomingCall = Calls.FindCall(CallState.IncomingRing);
                    if (incomingCall != null)
                    {
                        softphone.AcceptCall(incomingCall.CallId);
                        Calls.SetCallState(incomingCall.CallId, CallState.IncomingRingInProgressPending);
                    }
                    else
                    {
                        // When the device is not locked, Lock followed by Unlock only checks that
                        // it can be taken. If it cannot, the handler returns without focusing or
                        // dialling.
                        if (!Headset.IsLocked)
                        {
                            if (!Headset.Lock())
                            {
                                return;
                            }
                            Headset.Unlock();
                        }
                        softphone.BringInFocus();
                        Log.Write("CallManagerFromHeadsetHookSwitch Dial currentPhoneKeys=" + currentPhoneKeys);
                        // With no typed digits, going off-hook only brings the softphone to the
                        // front.
                        if (currentPhoneKeys != "")
                        {
                            currentPhoneKeys = SpeedDialCleanup();
                            redialNumber = currentPhoneKeys;
                            softphone.Dial(currentPhoneKeys);
                        }
                    }
                }
                else
                {
                    // Captured before the loop marks calls FinishPending, so it reflects whether a
                    // call was in progress at the moment of hanging up.
                    var callInProgress = Calls.Any(CallState.InProgress);
                    Log.Write($"CallManager.FromHeadsetHookSwitch on-hook hasActiveCall={callInProgress}");
                    if (Calls.Any(CallState.IncomingRing))
                    {
                        Log.Write("CallManager.FromHeadsetHookSwitch on-hook ignoring, because incoming call exist");
                        return;
                    }
                    currentPhoneKeys = "";
                    foreach (var call in Calls.AllCalls)
                    {
                        Log.Write($"CallManager.FromHeadsetHookSwitch on-hook callerid:{call.CallerId} callstate={call.CallState}");
                        // Ending marks the call FinishPending; FromSoftphoneCallEnded removes it
                        // later. Held calls survive the hang-up.
                        if (call.CallState != CallState.IncomingRing && call.CallState != CallState.OnLocalHold)
                        {
                            softphone.EndCall(call.CallId);
                            Calls.SetCallState(call.CallId, CallState.FinishPending);
                        }
                        else
                        {
                            // For each surviving held call, the window is (re)opened if a call had
                            // been in progress, so its ending does not drop the line before the
                            // softphone's Accept/Dial messages arrive.
                            if (callInProgress)
                            {
                                Log.Write("CallManager.FromHeadsetHookSwitch Opening off-hook event window");
                                offHookEventWindowOpen = true;
                                offHookEventWindowTimer.Change(OFF_HOOK_EVENT_TIMEOUT_MS, Timeout.Infinite);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetHookSwitch", e);
            }
        }

        /// <summary>
        /// The flag is stored before the softphone check, so it takes effect even without a
        /// softphone. Presence is only updated when presence is enabled.
        /// </summary>
        public void FromHeadsetIdleBusyChanged(bool idleBusy)
        {
            try
            {
                Log.Write($"CallManager.FromHeadsetIdleBusyChanged lineBusy={idleBusy}");
                IsDeviceIdleBusy = idleBusy;
                if (softphone == null)
                {
                    return;
                }
                if (!SetPresenceEnabled)
                {
                    return;
                }

                lock (lockObject)
                {
                    softphone.UpdatePresenceForIdleBusy(idleBusy);
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetIdleBusyChanged", e);
            }
        }

        public void FromHeadsetLineBusyChanged(bool lineBusy)
        {
            try
            {
                Log.Write($"CallManager.FromHeadsetLineBusyChanged lineBusy={lineBusy}");
                // Stored before any early return, so IsDeviceBusy always follows the device.
                IsDeviceBusy = lineBusy;
                if (softphone == null)
                {
                    return;
                }
                // Do not send lineBusy=true, if we don't use presence
                if (lineBusy && !SetPresenceEnabled)
                {
                    return;
                }
                // Do not send lineBusy, if we have settings busylight
                if (IsDeviceIdleBusy)
                {
                    return;
                }
                // Without presence, only lineBusy=false gets here, and nothing is sent while the
                // idle-busy flag is set.
                lock (lockObject)
                {
                    softphone.UpdatePresence(lineBusy);
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetLineBusyChanged", e);
            }
        }

        /// <summary>
        /// Toggles the shared mute flag and sends the result to the softphone, but only while the
        /// device is locked, which happens during calls. FromSoftphoneMicrophoneMute overwrites the
        /// flag, so the next toggle starts from the softphone's state.
        /// </summary>
        public void FromHeadsetMicrophoneMute()
        {
            try
            {
                Log.Write("CallManager.FromHeadsetMicrophoneMute");
                if (softphone == null)
                {
                    return;
                }
                if (!Headset.IsLocked)
                {
                    return;
                }
                lock (lockObject)
                {
                    muted = !muted;
                    softphone.SetMicrophoneMute(muted);
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetMicrophoneMute", e);
            }
        }

        /// <summary>
        /// Acts on key release only and removes the last digit: "123" becomes "12". An empty buffer
        /// stays empty.
        /// </summary>
        public void FromHeadsetPhoneKeyClear(bool keyPressed)
        {
            try
            {
                Log.Write($"CallManager.FromHeadsetPhoneKeyClear keypressed={keyPressed}");
                if (!keyPressed)
                {
                    if (currentPhoneKeys.Length > 0)
                    {
                        string cleanedNumber = "";
                        for (int i = 0; i < currentPhoneKeys.Length - 1; i++)
                        {
                            cleanedNumber += currentPhoneKeys[i].ToString();
                        }
                        currentPhoneKeys = cleanedNumber;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetPhoneKeyClear", e);
            }
        }

        /// <summary>
        /// Only the release event appends, so each key press adds its character once.
        /// </summary>
        public void FromHeadsetPhoneKeyNumber(char key, bool keyPressed)
        {
            try
            {
                Log.Write($"CallManager.FromHeadsetPhoneKeyNumber key={key} keypressed={keyPressed}");
                if (!keyPressed)
                {
                    currentPhoneKeys += key;
                    Log.Write($"CallManager.FromHeadsetPhoneKeyNumber currentPhoneKeys = " + currentPhoneKeys);
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetPhoneKeyNumber", e);
            }
        }

        /// <summary>
        /// Dials the stored redial number. An unlocked device must be lockable, checked with Lock
        /// then Unlock as for an off-hook dial, or nothing is dialled.
        /// </summary>
        public void FromHeadsetRedial()
        {
            try
            {
                Log.Write($"CallManager.FromHeadsetRedial redialNumber={redialNumber}");
                if (softphone == null)
                {
                    return;
                }
                lock (lockObject)
                {
                    if (!Headset.IsLocked)
                    {
                        if (!Headset.Lock())
                        {
                            return;
                        }
                        Headset.Unlock();
                    }
                    softphone.Dial(redialNumber);
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetRedial", e);
            }
        }

        /// <summary>
        /// With a ringing call and a locked device, the call is rejected. Otherwise every call on
        /// local hold is ended. The call list is left unchanged here; the softphone's end event
        /// removes the calls.
        /// </summary>
        public void FromHeadsetRejectCall()
        {
            try
            {
                Log.Write("CallManager.FromHeadsetRejectCall");
                if (softphone == null)
                {
                    return;
                }
                lock (lockObject)
                {
                    var incomingCall = Calls.FindCall(CallState.IncomingRing);
                    if (incomingCall != null && Headset.IsLocked)
                    {
                        softphone.RejectCall(incomingCall.CallId);
                    }
                    else
                    {
                        var onHoldCalls = Calls.AllCalls.Where(call => call.CallState == CallState.OnLocalHold);
                        foreach (var onHoldCall in onHoldCalls)
                        {
                            softphone.EndCall(onHoldCall.CallId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromHeadsetRejectCall", e);
            }
        }

        /// <summary>
        /// Removes an ended call and sets the device to match what remains. Unknown ids are
        /// ignored. Device changes are made only while it is locked, and the last call's end
        /// unmutes and unlocks it.
        /// </summary>
        public void FromSoftphoneCallEnded(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write($"CallManager.FromSoftphoneCallEnded callId={callId} headsetmuted={Headset?.IsMicrophoneMuted}");
                    var setRingerOn = false;
                    var incomingCall = Calls.FindCall(callId);
                    if (incomingCall == null)
                    {
                        Log.Write($"CallManager.FromSoftphoneCallEnded callId {callId} not found...");
                        return;
                    }
                    var callState = incomingCall.CallState;
                    // If the ended call was ringing, the ringer is stopped and setRingerOn is
                    // noted. This lets a second ringing call start the ringer again below.
                    if (callState == CallState.IncomingRing || callState == CallState.IncomingRingInProgressPending)
                    {
                        // if ringing, stop ringing
                        if (Headset != null && Headset.IsLocked)
                        {
                            setRingerOn = true;
                            Headset.SetRinger(false);
                        }
                    }
                    Calls.EndCall(callId);
                    Log.Write($"CallManager.FromSoftphoneCallEnded Call ended, number of calls = {Calls.NumberOfCalls}");
                    if (Headset != null && Headset.IsLocked)
                    {
                        // If held calls remain, the hold indicator is kept. The hook follows
                        // AnyCallsActive, so only-held calls leave the device on-hook when it
                        // supports hold.
                        var otherCall = Calls.GetNextOnHoldCall();
                        if (otherCall != null)
                        {
                            Headset.SetCallOnHold(true);
                            // When other end of held call(s) ends, it may be necessary to go off-hook
                            Headset.SetHookState(AnyCallsActive());
                        }
                        else
                        {
                            // Reset so that the re-ring branch is taken only when this ended call
                            // was the one that stopped the ringer.
                            incomingCall = null;
                            if (setRingerOn)
                            {
                                incomingCall = Calls.FindCall(CallState.IncomingRing);
                            }
                            if (incomingCall != null)
                            {
                                Headset.SetRinger(true);
                                if (Headset.IsCallerIdSupported && !string.IsNullOrEmpty(incomingCall.CallerId))
                                {
                                    Headset.SetCallerId(incomingCall.CallerId);
                                }
                            }
                            else if (AnyCallsActive())
                            {
                                Headset.SetHookState(true);
                            }
                            else if (offHookEventWindowOpen)
                            {
                                // After an off-hook event we wait a while before setting the hookswitch to false to allow SoftphoneManager to send the Accept/Dial messages first.
                                Log.Write("CallManager.FromSoftphoneCallEnded Starting on-hook timer");
                                onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                            }
                            else
                            {
                                Headset.SetHookState(false);
                            }
                            Headset.SetCallOnHold(false);
                        }
                        // If we've just ended the last call, then unlock the device
                        if (Calls.NumberOfCalls == 0)
                        {
                            Headset.SetMicrophoneMuted(false);
                            Headset.Unlock();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneCallEnded", e);
            }
        }

        /// <summary>
        /// Confirms that a call is connected. Unknown ids are ignored, and calls already marked
        /// OnHoldPending or FinishPending are left alone, so a late in-progress event cannot undo a
        /// requested hold or hang-up. Otherwise the on-hook timer is cancelled, the call becomes
        /// InProgress and a locked device goes off-hook.
        /// </summary>
        public void FromSoftphoneCallInProgress(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write("CallManager.FromSoftphoneCallInProgress - callId=" + callId);
                    var setRingerOff = false;
                    var activeCall = Calls.FindCall(callId);
                    if (activeCall == null)
                    {
                        Log.Write($"CallManager.FromSoftphoneCallInProgress call {callId} not found...");
                        return;
                    }
                    // Any in-progress event clears the far-end hold mark, so flash can put this
                    // call on hold again.
                    if (activeCall.OnRemotehold)
                    {
                        activeCall.OnRemotehold = false;
                    }
                    if (activeCall.CallState == CallState.OnHoldPending || activeCall.CallState == CallState.FinishPending)
                    {
                        Log.Write($"CallManager.FromSoftphoneCallInProgress call {callId} is {activeCall.CallState} ... ignoring");
                        return;
                    }

                    // Being here call is active and being ringing or just answered
                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Noted before the state is overwritten below, because afterwards the call no
                    // longer shows that it was ringing.
                    if (activeCall.CallState == CallState.IncomingRingInProgressPending || activeCall.CallState == CallState.IncomingRing)
                    {
                        setRingerOff = true;
                    }

                    Calls.SetCallState(activeCall.CallId, CallState.InProgress);
                    if (Headset != null && Headset.IsLocked)
                    {
                        // Invert off-hook, if call is incoming, device may already be off-hook
                        Headset.SetHookState(true);
                        // The hold indicator stays on while any other call is still held.
                        Headset.SetCallOnHold(Calls.Any(CallState.OnLocalHold));
                        currentPhoneKeys = "";

                        if (setRingerOff)
                        {
                            // headset raw: check if incoming call is ending
                            Headset.SetRinger(false);
                        }

                        // Another call still ringing restarts the ringer and shows its caller id,
                        // so answering one call does not silence a waiting one.
                        var incomingCall = Calls.FindCall(CallState.IncomingRing);
                        if (incomingCall != null)
                        {
                            Headset.SetRinger(true);
                            if (Headset.IsCallerIdSupported && !string.IsNullOrEmpty(incomingCall.CallerId))
                            {
                                Headset.SetCallerId(incomingCall.CallerId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneCallInProgress", e);
            }
        }

        /// <summary>
        /// Confirms a hold, but only when the headset supports hold; unknown or already held calls
        /// are ignored. The call becomes OnLocalHold and the indicator is lit. With no call
        /// ringing, the device stays off-hook if another call is active; otherwise the delayed
        /// on-hook is armed.
        /// </summary>
        public void FromSoftphoneCallOnHold(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write($"CallManager.FromSoftphoneCallOnHold: CallId={callId}");
                    if (Headset == null || !Headset.IsCallOnHoldSupported)
                    {
                        return;
                    }
                    var heldCallInProgress = Calls.FindCall(callId);
                    if (heldCallInProgress == null || heldCallInProgress.CallState == CallState.OnLocalHold)
                    {
                        return;
                    }
                    // Read before the state changes to OnLocalHold, so a held call that was
                    // ringing still stops the ringer.
                    var setRingerOff = heldCallInProgress.CallState == CallState.IncomingRing ||
                        heldCallInProgress.CallState == CallState.IncomingRingInProgressPending;
                    Headset.SetCallOnHold(true);
                    Calls.SetCallState(heldCallInProgress.CallId, CallState.OnLocalHold);
                    if (!Calls.Any(CallState.IncomingRing))
                    {
                        if (AnyCallsActive())
                        {
                            Headset.SetHookState(true);
                        }
                        else
                        {
                            onHookTimer.Change(ON_HOOK_DELAY_MS, Timeout.Infinite);
                        }
                    }
                    if (setRingerOff)
                    {
                        // headset raw: check if incoming call is put on hold
                        Headset.SetRinger(false);
                    }

                    // Fires only once every requested hold has been confirmed, so the new call is
                    // dialled after the line is free.
                    if (redialPending && !Calls.Any(CallState.OnHoldPending))
                    {
                        redialPending = false;
                        redialNumber = currentPhoneKeys; // Set redial number for after the line is released    
                        softphone.Dial(currentPhoneKeys);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("CallManager.FromSoftphoneCallOnHold exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Only a call in OnLocalHold moves to InProgress; other states are ignored. The device
        /// goes off-hook, and the hold indicator is cleared once no held calls remain.
        /// </summary>
        public void FromSoftphoneCallResumed(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write("CallManager.FromSoftphoneCallResumed - call ID:" + callId);
                    var heldCallResumed = Calls.FindCall(callId);
                    if (heldCallResumed == null)
                    {
                        Log.Write("CallManager.FromSoftphoneCallResumed - call ID not found");
                        return;
                    }
                    if (heldCallResumed.CallState == CallState.OnLocalHold)
                    {
                        // Move call to call in progress
                        Calls.SetCallState(heldCallResumed.CallId, CallState.InProgress);

                        if (Headset != null)
                        {
                            // Transfer state to headset
                            Headset.SetHookState(true);
                            // Unset call on hold state is no calls on hold!
                            if (!Calls.Any(CallState.OnLocalHold))
                            {
                                Headset.SetCallOnHold(false);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneCallResumed", e);
            }
        }

        /// <summary>
        /// Registers a new ringing call. Duplicate ids and a device that cannot be locked are
        /// ignored. The ringer and caller id are sent only if no other call already rings, but the
        /// parsed caller id is always stored with the call.
        /// </summary>
        public void FromSoftphoneIncomingCall(string callId, string callerId, string conferenceId = null)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write($"CallManager.FromSoftphoneIncomingCall({callId},{callerId},{conferenceId})");
                    if (Headset == null)
                    {
                        return;
                    }
                    if (Calls.FindCall(callId) != null)
                    {
                        return;
                    }
                    if (!Headset.Lock())
                    {
                        Log.Write($"CallManager.FromSoftphoneIncomingCall: Unable to lock Headset");
                        return;
                    }
                    var localCallerId = string.Empty;

                    // Avoid sending ring more than one time for only one conference. The caller id
                    // is parsed for a call that comes while another rings too, so that it can be
                    // shown once that call is answered or ends.
                    var alreadyRinging = Calls.Any(CallState.IncomingRing);
                    if (!alreadyRinging)
                    {
                        Headset.SetRinger(true);
                    }
                    // Caller id is parsed only when the device supports it; otherwise the call is
                    // stored with an empty caller id.
                    if (Headset.IsCallerIdSupported & !String.IsNullOrEmpty(callerId))
                    {
                        int posEmailAt = callerId.IndexOf('@');
                        int posPlusSign = callerId.IndexOf('+');
                        int posColon = callerId.IndexOf(':');
                        try
                        {
                            // Examples: "sip:+123@host" gives "+123" (from '+' up to '@'), and
                            // "sip:123@host" gives "123" (after ':' up to '@'). "+123@host" has
                            // '+' at index 0, which fails the > 0 test, and no ':', so the whole
                            // string is kept. So is any value without '@'.
                            if (posPlusSign > 0 && posEmailAt > 0 && posEmailAt > posPlusSign)
                            {
                                localCallerId = callerId.Substring(posPlusSign, posEmailAt - posPlusSign);
                            }
                            else if (posColon > 0 && posEmailAt > 0 && posEmailAt > posColon)
                            {
                                localCallerId = callerId.Substring(posColon + 1, posEmailAt - posColon - 1);
                            }
                            else
                            {
                                localCallerId = callerId;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Write("CallManager.FromSoftphoneIncomingCall - error parsing callerId:", e);
                            localCallerId = callerId;
                        }
                        if (!alreadyRinging)
                        {
                            Headset.SetCallerId(localCallerId);
                        }
                    }

                    Calls.PlaceCall(callId, CallState.IncomingRing, CallDirection.IncomingCall, localCallerId, conferenceId);
                    Log.Write($"CallManager.FromSoftphoneIncomingCall accepting call callid:{callId} callerid:{localCallerId}");
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneIncomingCall", e);
            }
        }

        /// <summary>
        /// The mute flag always follows the softphone, so later toggles and a new headset start
        /// from it. The device is only changed while calls exist and it is locked.
        /// </summary>
        public void FromSoftphoneMicrophoneMute(bool mute)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write("CallManager.FromSoftphoneMicrophoneMute mute= " + mute);
                    muted = mute;

                    if (Calls.NumberOfCalls != 0)
                    {
                        if (Headset != null)
                        {
                            if (Headset.IsLocked)
                            {
                                Headset.SetMicrophoneMuted(mute);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneMicrophoneMute", e);
            }
        }

        /// <summary>
        /// Registers a new outgoing call. Duplicate ids are ignored. The on-hook timer is cancelled
        /// before locking, so an on-hook still pending from an earlier hold or ending cannot drop
        /// the new call. The call is stored as OutgoingRing, which counts as active, and the device
        /// goes off-hook.
        /// </summary>
        public void FromSoftphoneOutgoingCall(string callId, string callerId, string conferenceId = null)
        {
            try
            {
                lock (lockObject)
                {
                    Log.Write(string.Format("FromSoftphoneOutgoingCall.FromSoftphoneOutgoingCall - callId = {0} callerId = {1}", callId, callerId));
                    if (Headset == null)
                    {
                        return;
                    }
                    if (Calls.FindCall(callId) != null)
                    {
                        return;
                    }

                    onHookTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (!Headset.Lock())
                    {
                        return;
                    }

                    // An empty callerId keeps the previous redial number.
                    if (!string.IsNullOrEmpty(callerId))
                    {
                        redialNumber = callerId;
                    }
                   
                    Calls.PlaceCall(callId, CallState.OutgoingRing, CallDirection.OutgoingCall, callerId, conferenceId);
                    Log.Write($"CallManager.FromSoftphoneOutgoingCall placing call {callId}");
                    Headset.SetHookState(true);            
                }
            }
            catch (Exception e)
            {
                Log.Write("CallManager.FromSoftphoneOutgoingCall", e);
            }
        }

        /// <summary>
        /// Ends every known call through FromSoftphoneCallEnded, so the device is updated as on a
        /// normal hang-up and is unmuted and unlocked after the last one. It runs when Softphone is
        /// set to null.
        /// </summary>
        public void FromSoftphoneSignOut()
        {
            // A copy is walked, because ending a call removes it from AllCalls.
            Calls.AllCalls.ToList().ForEach(c => FromSoftphoneCallEnded(c.CallId));
        }
        #endregion

        #region Headset event handlers

        /// <summary>
        /// Acts only when the device changes, and always clears any pending redial. Removing the
        /// device clears the typed digits. A new device takes over current calls: with active or
        /// held calls it is locked and taken off-hook, muted if needed and shown as holding. With
        /// only a ringing call it rings and shows the caller id.
        /// </summary>
        public ITelephonyDevice Headset
        {
            get => headset;

            set
            {
                if (!Equals(headset, value))
                {
                    headset = value;

                    redialPending = false; // clear out any pending redials
                    
                    if (headset == null)
                    {
                        // Clear out, if this device is removed for the slot
                        currentPhoneKeys = "";
                    }
                    else
                    {
                        var isOnLocalHold = Calls.Any(CallState.OnLocalHold);
                        var anyActiveCalls = AnyCallsActive();

                        if (anyActiveCalls || isOnLocalHold)
                        {
                            // If active calls, then stay off-hook
                            if (headset.Lock())
                            {
                                headset.SetHookState(true);
                                // The mute flag is applied only when a softphone is present.
                                if (softphone != null && muted)
                                {
                                    // Initially do not mute - only when logged in to Softphone
                                    headset.SetMicrophoneMuted(true);
                                }

                                if (headset.IsCallOnHoldSupported && isOnLocalHold)
                                {
                                    headset.SetCallOnHold(true);
                                    // With hold support and only held calls, the device shows hold
                                    // but goes back on-hook, as AnyCallsActive would decide.
                                    if (!anyActiveCalls)
                                    {
                                        // if all calls are on hold, sent on-hook
                                        headset.SetHookState(false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Update device state to reflect any ringing calls
                            var ring = Calls.FindCall(CallState.IncomingRing);
                            if (ring != null)
                            {
                                if (headset.Lock())
                                {
                                    headset.SetRinger(true);
                                    if (headset.IsCallerIdSupported && ring.CallerId != "")
                                    {
                                        headset.SetCallerId(ring.CallerId);
                                    }
                                }
                            }
                        }
                    }
                    // Presence is refreshed only when both ends exist and presence is enabled.
                    if (softphone != null && Headset != null)
                    {
                        if (SetPresenceEnabled)
                        {
                            softphone.UpdatePresenceBasedOnSoftphoneAvailability();
                        }
                    }
                } // end if set headset
            }
        }

        /// <summary>
        /// Set from the device's line-busy event.
        /// </summary>
        public bool IsDeviceBusy { get; private set; }
        /// <summary>
        /// Set from the device's idle-busy event; while true, line-busy changes are not sent to the
        /// softphone.
        /// </summary>
        public bool IsDeviceIdleBusy { get; private set; }
        #endregion

        /// <summary>
        /// Turns on busylight control, idle-busy forwarding, forwarding of lineBusy=true and the
        /// presence refresh when a headset is set.
        /// </summary>
        public bool SetPresenceEnabled { get; set; }

        /// <summary>
        /// Setting null signs out, ending every call in the list; any other value just replaces the
        /// reference.
        /// </summary>
        public ISoftphone Softphone
        {
            get => softphone;

            set
            {
                softphone = value;
                if (softphone == null)
                {
                    FromSoftphoneSignOut();
                }
            }
        }

        /// <summary>
        /// Disposes the timers and drops the references, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the references to the headset and softphone and disposes both timers; a repeat
        /// call does nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // A second call returns here, so the timers are disposed only once.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                onHookTimer.Dispose();
                offHookEventWindowTimer.Dispose();
                headset = null;
                softphone = null;
            }
            disposed = true;
        }
    }
}
