/*
 * Exposes the softphone integration to a host that finds it through MEF, and owns the call
 * manager, headset provider and softphone adaptor, which it wires together. The constructor builds
 * and links these three parts. Start runs a long-lived worker thread that starts the headset
 * provider, connects the adaptor and then keeps a Windows Forms message loop running. Stop
 * disposes the three parts and posts an exit to that loop. Status strings from the adaptor become
 * IntegrationState values, and state and device changes are announced through PropertyChanged;
 * Start rebuilds the parts that Stop released.
 */
using SoftphoneIntegrationPartInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// The MEF Export attribute lets a host's composition container supply this class wherever an
    /// ISoftphoneIntegrationPart is imported.
    /// </summary>
    [Export(typeof(ISoftphoneIntegrationPart))]
    public class SoftphoneIntegrationPart : ISoftphoneIntegrationPart, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fills the {0} in NOTCONNECTED and prefixes every entry written through Log.
        /// </summary>
        public const string SOFTPHONE_NAME = "BroadSoft UC One";
        private const string INTEGRATION_MODULE_NAME = "Broad Soft Integration Module";

        /// <summary>
        /// Compared with SoftphoneInFocus to decide whether this part has the focus.
        /// </summary>
        private static readonly Guid SoftphoneId = new Guid("8774651c-2a98-4a20-ade7-6377255b5d68");
        private const int GNP_SP_SKYPE = 7;

        /// <summary>
        /// Created by the constructor, cleared by Stop, and created again by Start when callManager
        /// is null.
        /// </summary>
        private ISoftphone softphoneAdaptor;

        private ICallManager callManager;

        private IHeadsetProvider headsetProvider;

        /// <summary>
        /// Kept here so the focus can be handed to a headset provider that Start creates later.
        /// </summary>
        private bool isInFocus;

        private Guid softphoneInFocus;

        /// <summary>
        /// The worker thread's context, through which Stop ends that thread's message loop.
        /// </summary>
        private SynchronizationContext workerContext;

        /// <summary>
        /// The adaptor sends this exact literal without filling it in; UpdateSoftphoneStatus
        /// matches on it and inserts SOFTPHONE_NAME.
        /// </summary>
        public const string NOTCONNECTED = "Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in";
        public const string CONNECTED = "Connected";

        /// <summary>
        /// Constructor 
        /// </summary>
        public SoftphoneIntegrationPart()
        {
            softphoneInFocus = Guid.Empty;
            // Sets the state before any part exists, so CurrentIntegrationState starts as not
            // connected with the name filled in.
            UpdateState(new IntegrationState(false, string.Format(NOTCONNECTED, SOFTPHONE_NAME)));
            IsSoftphoneInstalled = SoftphoneAdaptor.IsSoftphoneInstalled();

            callManager = new CallManager();
            headsetProvider = new HeadsetProvider(callManager);
            softphoneAdaptor = new SoftphoneAdaptor(UpdateSoftphoneStatus, UpdateCallControlDevice, UpdateAudioInputDevice, callManager);
            // Set after the adaptor exists, because the adaptor needs the call manager first; the
            // two then refer to each other.
            callManager.Softphone = softphoneAdaptor;
        }

        /// <summary>
        /// "Connected" gives a connected state with empty text. The raw NOTCONNECTED literal gives
        /// not connected with SOFTPHONE_NAME filled in. Any other text gives not connected with
        /// that text as given. A null msg throws inside the try and is only logged.
        /// </summary>
        private void UpdateSoftphoneStatus(string msg)
        {
            try
            {
                if (msg.Equals(SoftphoneIntegrationPart.CONNECTED))
                    UpdateState(new IntegrationState(true, string.Empty));
                else if (msg.Equals(SoftphoneIntegrationPart.NOTCONNECTED))
                    UpdateState(new IntegrationState(false, string.Format(SoftphoneIntegrationPart.NOTCONNECTED, SOFTPHONE_NAME)));
                else
                    UpdateState(new IntegrationState(false, msg));
            }
            catch (Exception ex)
            {
                Log.Write("UpdateSoftphoneStatus", ex);
            }
        }

        /// <summary>
        /// A state equal to the current one, as IntegrationState.Equals judges it, is dropped, so
        /// listeners hear only changes. The null check covers the first call from the constructor.
        /// </summary>
        internal void UpdateState(IntegrationState state)
        {
            if (CurrentIntegrationState != null && CurrentIntegrationState.Equals(state))
            {
                return;
            }

            CurrentIntegrationState = state;

            NotifyPropertyChanged("CurrentIntegrationState");
        }

        /// <summary>
        /// Unlike UpdateState, these device updates raise PropertyChanged every time, even for the
        /// same name. usbDevicePath is not stored.
        /// </summary>
        internal void UpdateCallControlDevice(string usbDevicePath, string deviceName)
        {
            Log.Write(string.Format("UpdateCallControlDevice. New call control device: {0}", deviceName));

            CallControlDevice = deviceName;
            NotifyPropertyChanged("CallControlDevice");
        }

        internal void UpdateAudioInputDevice(string deviceName)
        {
            Log.Write(string.Format("UpdateAudioInputDevice. New audio input device: {0}", deviceName));
            AudioInputDevice = deviceName;
            NotifyPropertyChanged("AudioInputDevice");
        }

        #region FromDeviceLayer

        /// <summary>
        /// Exceptions from the headset provider are logged, not passed back to the device layer.
        /// </summary>
        public void DeviceAdded(List<string> usbDevicePaths)
        {
            try
            {
                Log.Write(string.Format("Device has been added: {0}", usbDevicePaths));
                headsetProvider.DeviceAdded(usbDevicePaths);
            }
            catch (Exception ex)
            {
                Log.Write("DeviceAddedEventDelegate", ex);
            }
        }

        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            try
            {
                Log.Write(string.Format("Device has been removed: {0}", usbDevicePaths));
                headsetProvider.DeviceRemoved(usbDevicePaths);
            }
            catch (Exception ex)
            {
                Log.Write("DeviceRemovedEventDelegate", ex);
            }
        }

        #endregion

        #region ISoftphoneIntegrationPart implementation

        public event ChangedHandler<Exception> ExceptionFromWorkerThread;

        public Version Version { get { return Assembly.GetExecutingAssembly().GetName().Version; } }

        public bool IsLyncSoftphone { get { return false; } }

        public bool IsSdkSoftphone { get { return false; } }

        public int GnpPreferredSoftphoneId { get { return GNP_SP_SKYPE; } }

        public Guid Id { get { return SoftphoneId; } }

        public string Name { get { return INTEGRATION_MODULE_NAME; } }

        public string SoftphoneName { get { return SOFTPHONE_NAME; } }

        public bool IsSetPresenceSupported { get { return false; } }

        #region IsStarted

        public bool IsStarted { get; private set; }

        #endregion

        #region IsCallControlDeviceSupported

        public bool IsCallControlDeviceSupported { get { return false; } }

        #endregion

        #region CallControlDevice

        public string CallControlDevice { get; set; }

        #endregion

        #region IsAudioInputDeviceSupported

        public bool IsAudioInputDeviceSupported { get { return false; } }

        #endregion

        #region AudioInputDevice

        public string AudioInputDevice { get; set; }

        #endregion

        #region IsAudioOutputDeviceSupported

        public bool IsAudioOutputDeviceSupported { get { return false; } }

        #endregion

        #region AudioOutputDevice

        public string AudioOutputDevice { get; set; }

        #endregion

        #region SoftphoneInFocus

        public Guid SoftphoneInFocus
        {
            get
            {
                return softphoneInFocus;
            }
            set
            {
                softphoneInFocus = value;
                // isInFocus is true only when the focused id equals Id; any other Guid, including
                // Guid.Empty, clears it.
                isInFocus = Id.Equals(softphoneInFocus);
                if (isInFocus) { Log.Write("is in focus"); }
                // After Stop there is no provider; Start hands isInFocus to the next one.
                if (headsetProvider != null)
                {
                    headsetProvider.IsInFocus = isInFocus;
                }
            }
        }

        #endregion

        #region CurrentIntegrationState

        public IntegrationState CurrentIntegrationState { get; private set; }

        #endregion

        #region IsSoftphoneInstalled

        public bool IsSoftphoneInstalled { get; private set; }

        #endregion

        #region SetPresenceEnabled

        public bool SetPresenceEnabled
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        #endregion

        #region Start

        public void Start()
        {
            // A call to Start on a part that is already started returns without doing anything.
            if (IsStarted)
            {
                return;
            }

            Log.Write("Starting Integration thread");
            // The worker sets this signal once the headset provider has started.
            var softphoneInterfaceStartedEvent = new AutoResetEvent(false);

            if (callManager == null)
            {
                // Stop released these, so they are made again as the constructor makes them.
                callManager = new CallManager();
                headsetProvider = new HeadsetProvider(callManager);
                softphoneAdaptor = new SoftphoneAdaptor(UpdateSoftphoneStatus, UpdateCallControlDevice, UpdateAudioInputDevice, callManager);
                callManager.Softphone = softphoneAdaptor;
            }

            // LongRunning asks for a dedicated thread, which Application.Run then occupies until
            // Stop ends its message loop.
            Task.Factory.StartNew(() =>
            {
                // Made on this thread before the started signal, so Stop can always reach it.
                workerContext = new WindowsFormsSynchronizationContext();
                headsetProvider.IsInFocus = isInFocus;
                headsetProvider.Start();
                // Set after the provider has started, so a device the host adds once Start returns
                // is not cleared by it, and before Connect, so Start does not wait for the
                // connection. A failed Connect schedules retries instead of faulting the task.
                softphoneInterfaceStartedEvent.Set();
                softphoneAdaptor.Connect();
                Application.Run();
            }, TaskCreationOptions.LongRunning).ContinueWith(o =>
            {
                // This continuation runs only when the worker task faults. It marks the part not
                // started and passes the inner exception to ExceptionFromWorkerThread. A normal
                // end of the loop after Stop does not run it.
                UpdateState(new IntegrationState(false, string.Format("Make sure {0} is running and you are logged in and enable the Jabra Add-in and disable the USB Device Add-in",
                                        SoftphoneName)));
                IsStarted = false;
                if (o.Exception != null)
                {
                    Log.Write("task exception: ", o.Exception.InnerException);
                    if (ExceptionFromWorkerThread != null)
                    {
                        ExceptionFromWorkerThread(this, o.Exception.InnerException);
                    }
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

            // Waits at most 10,000 ms. The result is not checked, so IsStarted is set either way.
            softphoneInterfaceStartedEvent.WaitOne(10000);
            Log.Write("integration is now started");
            IsStarted = true;
        }

        #endregion

        #region Stop

        /// <summary>
        /// A Stop before Start, or a second Stop, returns without doing anything.
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }

            try
            {
                // Parts are released in this order: call manager, headset provider, then adaptor.
                // Each field is set to null so Start knows to build fresh parts.
                if (callManager != null)
                {
                    callManager.Dispose();
                    callManager = null;
                }

                if (headsetProvider != null)
                {
                    headsetProvider.Dispose();
                    headsetProvider = null;
                }

                if (softphoneAdaptor != null)
                {
                    softphoneAdaptor.Disconnect();
                    softphoneAdaptor.Dispose();
                    softphoneAdaptor = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Stop threw an exception:", ex);
            }
            finally
            {
                // Runs even when disposal throws, so IsStarted is always cleared. ExitThread is
                // posted to the worker thread, because it ends the message loop of the thread it
                // runs on.
                workerContext.Post(o => Application.ExitThread(), null);
                IsStarted = false;
                Log.Write("Integration: The integration thread has stopped");
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Raised on whichever thread made the change, which may be the worker thread or a pool
        /// thread.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
