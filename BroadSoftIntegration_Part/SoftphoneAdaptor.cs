/*
 * Connects a call manager and the softphone's API wrapper in both directions. Commands from the
 * call manager, such as dial, answer, hold or mute, are logged and queued with BeginInvoke onto
 * pool threads. Each then runs under lockObject against the API and logs any failure instead of
 * throwing it. Events from the API become call manager calls: call state strings map to incoming,
 * in progress, on hold and ended; mute changes and outgoing calls are forwarded; and a successful
 * registration reports "Connected" and subscribes to call events. Connect starts the API with a
 * serialized connection description. A failed start or a lost connection arms a retry timer whose
 * first tick disposes it and calls Connect again, and Disconnect and Dispose cancel a pending
 * retry.
 */
using System;
using System.Globalization;
using BroadSoftIntegration_Part.BroadsoftSDK;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// Implements ISoftphone so the call manager can send commands, and IDisposable so the owner
    /// can stop the API and release the retry timer.
    /// </summary>
    public class SoftphoneAdaptor : ISoftphone, IDisposable
    {
        /// <summary>
        /// Receives every call, mute and sign-out event this class forwards. Dispose(true) disposes
        /// the instance and sets this property to null.
        /// </summary>
        public ICallManager CallManager { get; set; }

        /// <summary>
        /// Used as both the first delay and the period of the retry timer, and as the new delay
        /// when SoftphoneDisconnectEventD pushes a pending retry back.
        /// </summary>
        private const int CONNECT_RETRY_INTERVAL_MS = 10000;

        /// <summary>
        /// Serializes the API commands that run on pool threads, and guards connectRetryTimer. It
        /// is created in the constructor before any event is subscribed.
        /// </summary>
        private object lockObject;

        /// <summary>
        /// Null means no retry is pending. Connect and OnConnectionDisconnectedDel create a timer
        /// only when this is null, so a failure while one is pending does not add a second. Every
        /// check and change of it is made under lockObject, because the timer callback, the
        /// disconnect handler and Dispose run on different threads.
        /// </summary>
        private System.Threading.Timer connectRetryTimer;

        /// <summary>
        /// Lets the body of Dispose(bool) run only once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Created in the constructor and never replaced; every command and every subscribed event
        /// goes through this wrapper.
        /// </summary>
        private readonly IApiWrapper broadsoftApi;

        /// <summary>
        /// Callbacks supplied by the owner: status text, call-control device changes and audio
        /// input device changes.
        /// </summary>
        private readonly UpdateStatusMessageDelegate statusMessageDelegate;
        private readonly UpdateCallControlDelegate callControlDelegate;
        private readonly UpdateAudioInputDelegate audioInputDelegate;

        /// <summary>
        /// Handlers are held as delegate fields so they can be started with BeginInvoke, which
        /// queues the call on the thread pool and returns at once.
        /// </summary>
        private readonly OnConnectedDelegate onConnectedDelegate;
        private readonly OnDisconnectedDelegate onDisconnectedDelegate;

        private readonly AcceptCallDelegate acceptCallDel;
        private readonly RejectCallDelegate rejectCallDel;
        private readonly EndCallDelegate endCallDel;

        private readonly SetCallOnHoldDelegate setCallOnHoldDel;
        private readonly ResumeHeldCallDelegate resumeHeldCallDel;

        private readonly DialDelegate dialDel;
        private readonly BringInFocusDelegate bringInFocusDel;

        private readonly SetMicrophoneMuteDelegate setMicrophoneMuteDel;

        private readonly SoftphoneSignOutEventDelegate softphoneSignOutEventDel;
        private readonly SoftphoneDisconnectEventDelegate softphoneDisconnectEventDel;

        private readonly OnCallStatusDelegate onCallStatusDelegate;


        /// <summary>
        /// Stores the callbacks, creates the API wrapper and the lock, binds each delegate field to
        /// its handler and only then subscribes to the API events, so any handler that fires finds
        /// its delegate set. The API is not started here; Connect does that.
        /// </summary>
        public SoftphoneAdaptor(UpdateStatusMessageDelegate statusMessageDelegate, UpdateCallControlDelegate callControlDelegate, UpdateAudioInputDelegate audioInputDelegate, ICallManager callmanager)
        {
            Log.Write("SoftphoneAdaptor.SoftphoneAdaptor constructor");
            this.statusMessageDelegate = statusMessageDelegate;
            this.callControlDelegate = callControlDelegate;
            this.audioInputDelegate = audioInputDelegate;
            this.CallManager = callmanager;

            broadsoftApi = new BroadsoftSDK.ApiWrapper();

            lockObject = new object();

            onConnectedDelegate = OnConnectionEstablishedDel;
            onDisconnectedDelegate = OnConnectionDisconnectedDel;

            softphoneDisconnectEventDel = SoftphoneDisconnectEventD;
            softphoneSignOutEventDel = SoftphoneSignOutEventD;

            acceptCallDel = AcceptCallD;
            dialDel = DialD;

            endCallDel = EndCallD;
            rejectCallDel = RejectCallD;

            resumeHeldCallDel = ResumeHeldCallD;
            setCallOnHoldDel = SetCallOnHoldD;

            setMicrophoneMuteDel = SetMicrophoneMuteD;

            bringInFocusDel = BringInFocusD;

            onCallStatusDelegate = OnCallStatusChangedDel;


            //Connecting to Events from ApiWrapper
            broadsoftApi.OnSignedOut += SoftphoneSignOutEvent;

            //Event on loosing connection
            broadsoftApi.OnDisconnected += OnDisconnected;
            //Event on establishing the connection
            broadsoftApi.OnConnected += OnConnected;

            // Dispose(true) removes all seven subscriptions made in this constructor.
            broadsoftApi.OnRegistrationStatusChange += OnRegistrationStatusChange;

            broadsoftApi.OnCallStatusChange += OnCallStatus;

            broadsoftApi.OnCallMuteStatusChange += OnCallMuteStatusChange;

            broadsoftApi.OnNewCallStatusChange += OnNewCallStatusChange;
        }

     

        /// <summary>
        /// Only a registration that reports connected has an effect. "Connected" equals
        /// SoftphoneIntegrationPart.CONNECTED, which the owner turns into a connected state with
        /// empty text. Call events are subscribed only at this point.
        /// </summary>
        private void OnRegistrationStatusChange(object sender, ApiWrapper.OnRegistrationStatusEventArgs args)
        {
            if (args != null && args.IsConnected && broadsoftApi != null)
            {
                statusMessageDelegate.Invoke("Connected");
                broadsoftApi.SubscribeCallEvents();
            }
        }

        /// <summary>
        /// Only "outgoing" reaches the call manager, with the contact id formatted in the invariant
        /// culture and the address. Incoming calls are reported through the "ringing" state in
        /// OnCallStatusChangedDel, and any other direction is ignored.
        /// </summary>
        private void OnNewCallStatusChange(object sender, ApiWrapper.OnNewCallStatusEventArgs args)
        {
            if (args != null)
            {
                var direction = args.Direction;
                switch (direction)
                {
                    case "incoming":
                        break;
                    case "outgoing":
                        CallManager.FromSoftphoneOutgoingCall(args.ContactId.ToString(CultureInfo.InvariantCulture), args.Address, null);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards a mute change made in the softphone to the call manager; null args are ignored.
        /// </summary>
        private void OnCallMuteStatusChange(object sender, ApiWrapper.OnCallMuteStatusEventArgs args)
        {
            if (args != null)
            {
                CallManager.FromSoftphoneMicrophoneMute(args.Mute);
            }
        }

        /// <summary>
        /// Runs on a pool thread queued by OnCallStatus. "ringing" reports an incoming call with
        /// its address, "open" a call in progress, "onhold" a held call and "closed" an ended call.
        /// Other states and null args are dropped. The contact id is formatted with the invariant
        /// culture, so its string does not depend on the machine's locale.
        /// </summary>
        private void OnCallStatusChangedDel(ApiWrapper.OnCallStatusEventArgs args)
        {
            if (args != null)
            {
                string state = args.State;
                switch (state)
                {
                    case "ringing":
                        CallManager.FromSoftphoneIncomingCall(args.ContactId.ToString(CultureInfo.InvariantCulture), args.Address, null);
                        break;
                    case "open":
                        CallManager.FromSoftphoneCallInProgress(args.ContactId.ToString(CultureInfo.InvariantCulture));
                        break;
                    case "onhold":
                        CallManager.FromSoftphoneCallOnHold(args.ContactId.ToString(CultureInfo.InvariantCulture));
                        break;
                    case "closed":
                        CallManager.FromSoftphoneCallEnded(args.ContactId.ToString(CultureInfo.InvariantCulture));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Hands the event to a pool thread, so the thread that raised it returns without waiting
        /// on the call manager.
        /// </summary>
        private void OnCallStatus(object sender, ApiWrapper.OnCallStatusEventArgs eventArgs)
        {
            onCallStatusDelegate.BeginInvoke(eventArgs, null, null);
        }

        /// <summary>
        /// Runs on a pool thread queued by SoftphoneSignOutEvent. It holds the lock while the call
        /// manager handles sign-out, so sign-out handling does not overlap a command being sent.
        /// </summary>
        private void SoftphoneSignOutEventD()
        {
            lock (lockObject)
            {
                Log.Write("SoftphoneAdaptor.SoftphoneSignOutEventD()");

                CallManager.FromSoftphoneSignOut();
            }
        }

        /// <summary>
        /// Clears the call manager's softphone and shows the not-connected text. If a retry is
        /// pending, its next tick is pushed to 10 seconds from now.
        /// </summary>
        private void SoftphoneDisconnectEventD()
        {
            lock (lockObject)
            {
                Log.Write("SoftphoneAdaptor.SoftphoneConnectionDisconnectEventD()");

                CallManager.Softphone = null;

                // The format string is passed without being filled in. It equals
                // SoftphoneIntegrationPart.NOTCONNECTED, and UpdateSoftphoneStatus inserts the
                // softphone name.
                statusMessageDelegate("Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in");
                Log.Write("SoftphoneAdaptor.Disconnected from BroadSoft UC-One");

                if (connectRetryTimer != null)
                {
                    // Change restarts the countdown of the existing timer rather than creating a
                    // second one, so at most one retry stays pending.
                    connectRetryTimer.Change(CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                }
            }
        }


        /// <summary>
        /// The callId is only logged; the API call takes no id. The same holds for end, reject,
        /// hold and resume below. The lock keeps commands from different pool threads from reaching
        /// the API at the same time. Exceptions are logged here because nothing calls EndInvoke to
        /// observe them.
        /// </summary>
        private void AcceptCallD(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.AcceptCallD({0})", callId));
                        broadsoftApi.RequestAnswerCall();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.AcceptCall failed.", ex);
            }
        }

        private void DialD(string number)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.DialD({0})", number));
                        broadsoftApi.MakeCall(number);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.Dial failed.", ex);
            }
        }

        /// <summary>
        /// EndCallD and RejectCallD both send HangupCall, so ending and rejecting a call act the
        /// same at the API.
        /// </summary>
        private void EndCallD(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.EndCallD({0})", callId));
                        broadsoftApi.HangupCall();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.EndCall failed.", ex);
            }
        }

        private void RejectCallD(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.RejectCallD({0})", callId));
                        broadsoftApi.HangupCall();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.RejectCall failed.", ex);
            }
        }

        /// <summary>
        /// Resuming sends HoldCall(false); SetCallOnHoldD sends HoldCall(true).
        /// </summary>
        private void ResumeHeldCallD(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.ResumeHeldCallD({0})", callId));
                        broadsoftApi.HoldCall(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.ResumeHeldCall failed.", ex);
            }
        }

        private void SetCallOnHoldD(string callId)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.SetCallOnHoldD({0})", callId));
                        broadsoftApi.HoldCall(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.SetCallOnHold failed.", ex);
            }
        }

        /// <summary>
        /// The muted flag passes straight to MuteCall.
        /// </summary>
        private void SetMicrophoneMuteD(bool muted)
        {
            try
            {
                lock (lockObject)
                {
                    if (broadsoftApi != null)
                    {
                        Log.Write(string.Format("SoftphoneAdaptor.SetMicrophoneMuteD({0})", muted));
                        broadsoftApi.MuteCall(muted);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.SetMicrophoneMute failed.", ex);
            }
        }

        /// <summary>
        /// Unlike the other commands, this one does not take lockObject, so it can run while
        /// another command holds the lock.
        /// </summary>
        private void BringInFocusD()
        {
            try
            {
                if (broadsoftApi != null)
                {
                    broadsoftApi.BringInFocus();
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.BringInFocus failed.", ex);
            }
        }


        // wraps SoftphoneSignOutEventD
        private void SoftphoneSignOutEvent(object sender, EventArgs eventArgs)
        {
            // The lock is held only while the handler is queued; SoftphoneSignOutEventD takes it
            // again on its own pool thread.
            lock (lockObject)
            {
                Log.Write("SoftphoneAdaptor.SoftphoneAdaptor.SoftphoneSignOutEvent()");

                softphoneSignOutEventDel.BeginInvoke(null, null);
            }
        }

        // wraps SoftphoneDisconnectEventD
        private void SoftphoneDisconnectEvent()
        {
            lock (lockObject)
            {
                Log.Write("SoftphoneAdaptor.SoftphoneAdaptor.SoftphoneConnectionDisconnectEvent()");

                softphoneDisconnectEventDel.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Called from the integration's worker thread, and again from Reconnect on a timer thread.
        /// The connection description is serialized to JSON with Json.NET and passed to Start. A
        /// failure is logged and turned into a pending retry, never rethrown, so the caller carries
        /// on.
        /// </summary>
        public void Connect()
        {
            try
            {
               

                // A fixed identity and description, sent unchanged on every connect attempt.
                var connInfo = new BroadSoftIntegration_Part.BroadsoftSDK.MessageParser.ConnectionInfo
                {
                    UUID = "B8C1CF50-7AD8-4661-8749-786DE0B49B5F",
                    Version = "3.0",
                    UsbHeadset = true,
                    Localization = new BroadSoftIntegration_Part.BroadsoftSDK.MessageParser.Localization
                    {
                        Details = new BroadSoftIntegration_Part.BroadsoftSDK.MessageParser.Details
                        {
                            AddInName = "Jabra Add-in",
                            Description = "Add-in for supporting Jabra USB-devices with BTBC-client.",
                            VendorName = "Jabra",
                        },
                    },
                };

                broadsoftApi.Start(JsonConvert.SerializeObject(connInfo));

            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor: Connect exception:" + ex.Message);

                lock (lockObject)
                {
                    if (this.connectRetryTimer == null)
                    {
                        this.connectRetryTimer = new System.Threading.Timer(this.Reconnect, null, CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback on a pool thread. It takes the timer out and clears the field under the
        /// lock, so a second tick or a concurrent Disconnect finds null and does nothing. It then
        /// disposes the timer outside the lock and calls Connect, and a further failure arms a
        /// fresh timer. Example: Start fails at 0 s, a retry runs at 10 s and fails, and the next
        /// retry runs at about 20 s.
        /// </summary>
        public void Reconnect(Object state)
        {
            try
            {
                System.Threading.Timer timer;
                lock (lockObject)
                {
                    timer = connectRetryTimer;
                    connectRetryTimer = null;
                }
                if (timer != null)
                {
                    timer.Dispose();
                    Log.Write("SoftphoneAdaptor: Reconnect");
                    Connect();
                }
            }
            catch (Exception ex)
            {
                // Connect handles failures of Start itself, so this catch covers what escapes it
                // or the disposal of the timer.
                statusMessageDelegate("Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in");
                Log.Write("Broadsoft Failed to connect." + ex.Message);
            }
        }

        /// <summary>
        /// Cancels a pending retry, stops the API and clears the softphone from the call manager.
        /// Errors are logged rather than thrown, so a caller can go on to Dispose.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                Log.Write("SoftphoneAdaptor.Disconnect");

                lock (lockObject)
                {
                    if (connectRetryTimer != null)
                    {
                        connectRetryTimer.Dispose();
                        connectRetryTimer = null;
                    }
                }

                if (broadsoftApi != null)
                {
                    broadsoftApi.Stop();
                    statusMessageDelegate("Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in");
                    Log.Write("SoftphoneAdaptor Unregistered from UC_ONE");
                    CallManager.Softphone = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write("SoftphoneAdaptor.Disconnect failed.", ex);
            }
        }


        /// <summary>
        /// Each ISoftphone command logs on the caller's thread and queues its handler with
        /// BeginInvoke. The caller returns before the API is called, and any failure is only
        /// logged.
        /// </summary>
        void ISoftphone.SetMicrophoneMute(bool muted)
        {
            Log.Write(string.Format("SoftphoneAdaptor.SetMicrophoneMute({0})", muted));
            setMicrophoneMuteDel.BeginInvoke(muted, null, null);
        }

        void ISoftphone.SetCallOnHold(string callId)
        {
            Log.Write(string.Format("SoftphoneAdaptor.SetCallOnHold({0})", callId));
            setCallOnHoldDel.BeginInvoke(callId, null, null);
        }

        void ISoftphone.ResumeHeldCall(string callId)
        {
            Log.Write(string.Format("SoftphoneAdaptor.ResumeHeldCall({0})", callId));
            resumeHeldCallDel.BeginInvoke(callId, null, null);
        }

        void ISoftphone.RejectCall(string callId)
        {
            Log.Write(string.Format("SoftphoneAdaptor.RejectCall({0})", callId));
            rejectCallDel.BeginInvoke(callId, null, null);
        }

        /// <summary>
        /// EndCall, Dial, BringInFocus and AcceptCall are public rather than explicit, so they can
        /// also be called on a SoftphoneAdaptor reference.
        /// </summary>
        public void EndCall(string callId)
        {
            Log.Write(string.Format("SoftphoneAdaptor.EndCall({0})", callId));
            endCallDel.BeginInvoke(callId, null, null);
        }

        public void Dial(string number)
        {
            Log.Write(string.Format("SoftphoneAdaptor.Dial({0})", number));
            dialDel.BeginInvoke(number, null, null);
        }

        public void BringInFocus()
        {
            Log.Write("SoftphoneAdaptor.BringInFocus");
            bringInFocusDel.BeginInvoke(null, null);
        }

        public void AcceptCall(string callId)
        {
            Log.Write(string.Format("SoftphoneAdaptor.AcceptCall({0})", callId));
            acceptCallDel.BeginInvoke(callId, null, null);
        }

        public void UpdatePresence(bool inActiveCall)
        {
        }

        public void UpdatePresenceBasedOnSoftphoneAvailability()
        {
        }

        public void UpdatePresenceForIdleBusy(bool idleBusy)
        {
        }

        public void SetActiveDeviceOnSoftphone(string deviceId)
        {
        }

        /// <summary>
        /// Both null is reported as two empty strings. If only one is null, both values pass
        /// through unchanged: (null, "X") reaches the callback as (null, "X").
        /// </summary>
        public void CallControlDeviceChanged(string usbDevicePath, string device)
        {
            if (usbDevicePath == null && device == null)
            {
                callControlDelegate.Invoke(string.Empty, string.Empty);
                return;
            }

            callControlDelegate.Invoke(usbDevicePath, device);
        }

        /// <summary>
        /// A null or empty name reaches the callback as string.Empty.
        /// </summary>
        public void AudioDeviceChanged(string name)
        {
            audioInputDelegate.Invoke(String.IsNullOrEmpty(name) ? string.Empty : name);
        }

        /// <summary>
        /// Checks if the Softphone (Broadsoft UC-One) is installed on the current machine.
        /// </summary>
        /// <returns>True if installed, false if not</returns>
        public static bool IsSoftphoneInstalled()
        {
            // Checks three keys in order: current user, local machine, then the Wow6432Node view
            // that 32-bit programs use on 64-bit Windows. The first key found with at least one
            // subkey returns true. A key with no subkeys counts as absent, and any registry error
            // returns false.
            try
            {
                const string keyName = @"Software\BroadSoft";

                using (var regKey = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    if (regKey != null && regKey.SubKeyCount > 0)
                    {
                        Log.Write("SoftphoneAdaptor is installed");
                        return true;
                    }
                }

                using (var regKey = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (regKey != null && regKey.SubKeyCount > 0)
                    {
                        Log.Write("SoftphoneAdaptor is installed");
                        return true;
                    }
                }

                const string keyName32On64 = @"Software\Wow6432Node\BroadSoft";

                using (var regKey = Registry.LocalMachine.OpenSubKey(keyName32On64))
                {
                    if (regKey != null && regKey.SubKeyCount > 0)
                    {
                        Log.Write("SoftphoneAdaptor is installed");
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("SoftphoneAdaptor.IsSoftphoneInstalled", e);

                return false;
            }
            Log.Write("SoftphoneAdaptor is NOT installed");
            return false;
        }

        /// <summary>
        /// When connection to Broadsoft establishes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnConnected(object sender, EventArgs eventArgs)
        {
            // The connected status is reported by OnRegistrationStatusChange, not by this handler.
            onConnectedDelegate.BeginInvoke(null, null); //OnConnectionEstablishedDel

        }

        private void OnDisconnected(object sender, EventArgs eventArgs)
        {
            onDisconnectedDelegate.BeginInvoke(null, null); //OnConnectionDisconnectedDel
        }

        /// <summary>
        /// Runs on a pool thread after the API reports a lost connection. It shows the
        /// not-connected text and arms the retry timer, so Reconnect calls Connect after 10
        /// seconds.
        /// </summary>
        private void OnConnectionDisconnectedDel()
        {
            statusMessageDelegate("Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in");
            Log.Write("Broadsoft plugin Disconnected from Communicator.");

            //opret timeren
            lock (lockObject)
            {
                if (this.connectRetryTimer == null)
                {
                    connectRetryTimer = new System.Threading.Timer(this.Reconnect, null, CONNECT_RETRY_INTERVAL_MS, CONNECT_RETRY_INTERVAL_MS);
                }
            }
            

        }
        
        private void OnConnectionEstablishedDel()
        {
        }


        #region IDispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls return at once. With disposing false, the only effect is to mark the object
        /// disposed. The API is stopped and its events unsubscribed, so none reaches the handlers
        /// once the call manager is gone.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // The timer is cleared under the same lock Reconnect uses, so a callback that
                // takes the lock afterwards finds null and does not reconnect.
                lock (lockObject)
                {
                    if (connectRetryTimer != null)
                    {
                        // An infinite due time and period mean that no further
                        // Reconnect callbacks are scheduled. A callback that is already running
                        // still finishes. Dispose then releases the timer.
                        connectRetryTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                        connectRetryTimer.Dispose();
                        connectRetryTimer = null;
                    }
                }

                broadsoftApi.OnSignedOut -= SoftphoneSignOutEvent;
                broadsoftApi.OnDisconnected -= OnDisconnected;
                broadsoftApi.OnConnected -= OnConnected;
                broadsoftApi.OnRegistrationStatusChange -= OnRegistrationStatusChange;
                broadsoftApi.OnCallStatusChange -= OnCallStatus;
                broadsoftApi.OnCallMuteStatusChange -= OnCallMuteStatusChange;
                broadsoftApi.OnNewCallStatusChange -= OnNewCallStatusChange;
                broadsoftApi.Stop();

                // Disposing the adaptor also disposes the call manager it was given and clears the
                // property.
                if (CallManager != null)
                {
                    CallManager.Dispose();
                    CallManager = null;
                }
            }

            disposed = true;
        }

        #endregion

        /// <summary>
        /// Private delegate types, one per handler, whose BeginInvoke queues the handler on the
        /// thread pool with its arguments.
        /// </summary>
        private delegate void AcceptCallDelegate(string callId);

        private delegate void DialDelegate(string number);

        private delegate void EndCallDelegate(string callId);

        private delegate void RejectCallDelegate(string callId);

        private delegate void ResumeHeldCallDelegate(string callId);

        private delegate void SetCallOnHoldDelegate(string callId);

        private delegate void SetMicrophoneMuteDelegate(bool muted);

        private delegate void SoftphoneDisconnectEventDelegate();

        private delegate void SoftphoneSignOutEventDelegate();

        private delegate void BringInFocusDelegate();

        private delegate void OnCallStatusDelegate(ApiWrapper.OnCallStatusEventArgs args);

        private delegate void OnConnectedDelegate();
        private delegate void OnDisconnectedDelegate();

  }
}
