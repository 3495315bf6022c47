/*
 * Tracks attached telephony headsets, picks one as the current device handed to CallManager, and
 * turns that device's state changes and button presses into CallManager calls. DeviceAdded builds
 * one device from a group of USB paths and makes it current if none is; DeviceRemoved disposes the
 * detached device and falls back to the earliest-added remaining one. deviceLock serializes
 * device-list changes, event subscription and button handling, and events are subscribed only on
 * the current device. Stop and Dispose unsubscribe and release every device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelephonyApi;

namespace BroadSoftIntegration_Part
{
    public class HeadsetProvider : IHeadsetProvider, IDisposable
    {
        /// <summary>
        /// Guards availableDevices, CurrentDevice and the event subscriptions; the methods below
        /// also lock availableDevices itself inside this lock.
        /// </summary>
        private readonly object deviceLock = new object();
        private readonly List<ITelephonyDevice> availableDevices;
        /// <summary>
        /// Created on the first DeviceAdded and dropped by Dispose.
        /// </summary>
        private TelephonyDeviceFactory telephonyDeviceFactory;
        private bool disposed;

        public HeadsetProvider(ICallManager callmanager)
        {
            availableDevices = new List<ITelephonyDevice>();
            CallManager = callmanager;
        }

        /// <summary>
        /// Button presses reach CallManager only while this is true or the device reports itself
        /// locked.
        /// </summary>
        public bool IsInFocus { get; set; }
        public ICallManager CallManager { get; private set; }
        public ITelephonyDevice CurrentDevice { get; private set; }

        public void Start()
        {
            Log.Write("HeadsetProvider.Headsetprovider Start");
            // Listed devices are only forgotten here; Stop also unsubscribes and disposes them and
            // clears CallManager.Headset.
            CurrentDevice = null;
            availableDevices.Clear();
        }

        public void Stop()
        {
            try
            {
                Log.Write("HeadsetProvider.Headsetprovider Stop");
                // CallManager.Headset is cleared only when a device was current.
                if (CurrentDevice != null)
                {
                    CurrentDevice = null;
                    CallManager.Headset = null;
                }
                // The devices are released, so none keeps its handle open or its events coming.
                foreach (var device in availableDevices)
                {
                    RemoveEventHandlers(device);
                    device.Dispose();
                }
                availableDevices.Clear();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so Dispose goes on to release CallManager.
                Log.Write("HeadsetProvider.Stop", ex);
            }
        }

        public void DeviceAdded(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                var primaryPath = string.Empty;
                var secondaryPaths = new List<string>();
                // The first non-empty path is primary and every later path, empty or not, is
                // secondary; ["", "a", "b"] gives primary "a" with ["b"], while ["a", "", "b"]
                // gives primary "a" with ["", "b"].
                foreach (string path in usbDevicePaths)
                {
                    if (string.IsNullOrEmpty(primaryPath))
                    {
                        primaryPath = path;
                    }
                    else
                    {
                        secondaryPaths.Add(path);
                    }
                }

                if (telephonyDeviceFactory == null)
                {
                    telephonyDeviceFactory = new TelephonyDeviceFactory();
                }

                var newDevice = telephonyDeviceFactory.CreateInstance(primaryPath, secondaryPaths.ToArray(), null);
                if (newDevice == null)
                {
                    // Thrown while holding deviceLock; the lock statement releases it, and nothing
                    // has been added to the list yet.
                    throw new Exception("Unable to create instance");
                }

                lock (availableDevices)
                {
                    availableDevices.Add(newDevice);
                    // Only a device arriving while none is current becomes current; later ones
                    // wait in the list as fallbacks.
                    if (CurrentDevice == null)
                    {
                        CurrentDevice = newDevice;
                        CallManager.Headset = CurrentDevice;
                        Log.Write(string.Format("Call control device = '{0}', FW ver: {1}", newDevice.Name, newDevice.FirmwareVersion));

                        // Handlers are attached on a thread-pool thread, so events can be lost for
                        // a short time after attach. It takes deviceLock and reads CurrentDevice
                        // only when it runs.
                        new System.Windows.Forms.MethodInvoker(SetEventHandlers).BeginInvoke(null, null);
                    }
                }
            }
        }


        public void DeviceRemoved(List<string> usbDevicePaths)
        {
            lock (deviceLock)
            {
                // Only the first device whose UsbDevicePath is in the list is removed per call;
                // any other matches stay listed.
                var removedDevice = availableDevices.FirstOrDefault(device => usbDevicePaths.Contains(device.UsbDevicePath));
                if (removedDevice != null)
                {
                    lock (availableDevices)
                    {
                        availableDevices.Remove(removedDevice);
                        // Disposed before the check below, which compares references only and so
                        // still works on the disposed object.
                        removedDevice.Dispose();
                        
                        // Removing a device that is not current leaves CurrentDevice and the
                        // subscriptions unchanged.
                        if (CurrentDevice != null && CurrentDevice == removedDevice)
                        {
                            Log.Write("HeadsetProvider.Current headset detached: " + removedDevice.Name);
                            CurrentDevice = null;
                            if (availableDevices.Count > 0)
                            {
                                // The fallback is the earliest-added device still listed.
                                CurrentDevice = availableDevices[0];
                                Log.Write("HeadsetProvider.Switch over to device " + CurrentDevice.ProductId);
                            }
                            // Set even when no device is left, so CallManager.Headset becomes null
                            // in that case.
                            CallManager.Headset = CurrentDevice;
                            // SetEventHandlers takes deviceLock again on this same thread; Monitor
                            // locks are reentrant, so this does not deadlock.
                            SetEventHandlers();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes first, under deviceLock, so a device that is subscribed twice (the queued
        /// call after a detach has already subscribed the fallback) still gets each event once.
        /// </summary>
        private void SetEventHandlers()
        {
            lock (deviceLock)
            {
                // CurrentDevice can be null when the queued call runs after Stop or after the last
                // device was detached.
                if (CurrentDevice != null)
                {
                    Log.Write(string.Format("HeadsetProvider.SetEventHandlers  for {0}", CurrentDevice.Name));
                    RemoveEventHandlers(CurrentDevice);
                    CurrentDevice.StateChanged += OnDeviceStateEvent;
                    CurrentDevice.ButtonInput += OnDeviceButtonInput;
                }
            }
        }
		private void RemoveEventHandlers(ITelephonyDevice device)
        {
			Log.Write("HeadsetProvider.Re-Setting state event handler for device");
            device.StateChanged -= OnDeviceStateEvent;
            device.ButtonInput -= OnDeviceButtonInput;
        }

        /// <summary>
        /// Runs without deviceLock and without the IsInFocus check that button input has, so line
        /// and hook changes are forwarded whatever the focus.
        /// </summary>
        void OnDeviceStateEvent(object sender, StateChangeEventArgs state)
        {
            Log.Write(string.Format("OnOnDeviceStateEvent state.State={0} state.Value={1}", state.State, state.Value));			
            // Only lineBusy and offHook are forwarded, offHook as the idle/busy change; every
            // other state is only logged.
            switch (state.State)
            {
                case StateId.lineBusy:
                    CallManager.FromHeadsetLineBusyChanged(state.Value);
                    break;
                case StateId.offHook:
                    CallManager.FromHeadsetIdleBusyChanged(state.Value);
                    break;
            }
        }

        private void OnDeviceButtonInput(object sender, ButtonInputEventArgs args)
        {
            // The whole press is handled under deviceLock, so it cannot interleave with a device
            // switch or resubscription.
            lock (deviceLock)
            {
                var device = sender as ITelephonyDevice;
                // Events from a sender that is not an ITelephonyDevice are dropped without a log
                // entry.
                if (device == null) return;

                Log.Write(string.Format("OnDeviceButtonInput " + device.Name + " button event: {0} = {1} IsInFocus='{2}' IsLocked='{3}'", args.Button, args.Value.GetValueOrDefault(true), IsInFocus, device.IsLocked));
                // Presses from an unlocked device while the window is out of focus are logged and
                // dropped.
                if (IsInFocus || device.IsLocked)
                {
                    try
                    {
                        switch (args.Button)
                        {
                            case ButtonId.hookSwitch:
                                // A null Value is passed on as true, here and for the keypad keys
                                // below.
                                CallManager.FromHeadsetHookSwitch(args.Value.GetValueOrDefault(true));
                                break;

                            case ButtonId.microphoneMute:
                                CallManager.FromHeadsetMicrophoneMute();
                                break;

                            case ButtonId.redial://last dialed
                                CallManager.FromHeadsetRedial();
                                break;
                            case ButtonId.rejectCall:
                                CallManager.FromHeadsetRejectCall();
                                break;
                            case ButtonId.flash:
                                CallManager.FromHeadsetFlash();
                                break;
                            case ButtonId.fireAlarm:
                                CallManager.FromHeadsetFireAlarm();
                                break;
                            case ButtonId.phoneKey0:
                                CallManager.FromHeadsetPhoneKeyNumber('0', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey1:
                                CallManager.FromHeadsetPhoneKeyNumber('1', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey2:
                                CallManager.FromHeadsetPhoneKeyNumber('2', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey3:
                                CallManager.FromHeadsetPhoneKeyNumber('3', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey4:
                                CallManager.FromHeadsetPhoneKeyNumber('4', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey5:
                                CallManager.FromHeadsetPhoneKeyNumber('5', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey6:
                                CallManager.FromHeadsetPhoneKeyNumber('6', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey7:
                                CallManager.FromHeadsetPhoneKeyNumber('7', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey8:
                                CallManager.FromHeadsetPhoneKeyNumber('8', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKey9:
                                CallManager.FromHeadsetPhoneKeyNumber('9', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKeyStar:
                                CallManager.FromHeadsetPhoneKeyNumber('*', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKeyOctothorpe:
                                CallManager.FromHeadsetPhoneKeyNumber('#', args.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.phoneKeyAccents:
                                // The accents key always sends '+' with false, whatever the
                                // event's value.
                                CallManager.FromHeadsetPhoneKeyNumber('+', false);
                                break;
                            case ButtonId.phoneClearDisplay:
                                CallManager.FromHeadsetPhoneKeyClear(args.Value.GetValueOrDefault(true));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("HeadsetProvider.OnDeviceButtonInput", ex);
                    }
                }
                else
                {
                    Log.Write("HeadsetProvider.button event ignored");
                }
            }
        }

        public void Dispose()
        {
            // No finalizer is declared, so suppressing finalization only keeps the standard
            // dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// CallManager is disposed here as well, even though it was passed in from outside.
        /// Attached devices are released through Stop first.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // Repeat calls do nothing once disposed has been set.
            if (disposed)
                return;

            if (disposing)
            {
                // Stop runs first so every device is unsubscribed and disposed before CallManager
                // goes away.
                Stop();
                if (CallManager != null)
                {
                    CallManager.Dispose();
                    CallManager = null;
                }
                telephonyDeviceFactory = null;
            }
            // Set also when disposing is false, in which case nothing was released.
            disposed = true;
        }
    }
}
