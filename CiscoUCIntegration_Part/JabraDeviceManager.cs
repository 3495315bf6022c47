using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using JabraTelephonyApi;

namespace CiscoUCIntegration_Part
{
    /// <summary>
    /// Tracks attached headsets and keeps one current device, whose button and state events are
    /// passed on to call handling.
    /// </summary>
    internal sealed class JabraDeviceManager
    {
        private ITelephonyDevice _currentDevice;
        private q _cWrapper;
        private List<ITelephonyDevice> _devices;
        private TelephonyDeviceFactory _deviceFactory;
        /// <summary>
        /// Button presses are passed on only while this is true, or while the sending device is
        /// locked.
        /// </summary>
        private bool _acceptingEvents;
        private readonly object _devicesLock = new object();

        /// <summary>   Constructor. </summary>
        ///
        /// <param name="mainInterface">    The main interface.</param>

        public JabraDeviceManager(q mainInterface)
        {
            _cWrapper = mainInterface;
            _devices = new List<ITelephonyDevice>();
        }

        /// <summary>   Query if this object is accepting events. </summary>
        ///
        /// <returns>   true if acceptingEvents, false if not. </returns>

        public bool isAcceptingEvents()
        {
            return _acceptingEvents;
        }

        /// <summary>   Sets accepting events. </summary>
        ///
        /// <param name="value">    true to value. </param>

        public void setAcceptingEvents(bool value)
        {
            _acceptingEvents = value;
        }

        /// <summary>   Resets this object. </summary>

        public void Reset()
        {
            Logger.Write("Jabra - reset of devices");
            // Notifies before clearing, so the wrapper learns of the reset even while devices are
            // still listed.
            _cWrapper.Invoke( "NotifyConnectionArrived");
            _currentDevice = null;
            _devices.Clear();
        }

        /// <summary>   Device failure. </summary>
        ///
        /// <param name="shouldReset">  true to should reset. </param>

        public void deviceFailure(bool shouldReset)
        {
            try
            {
                Logger.Write("Jabra - Detach device");

                // Under the lock, as in attach and detach, which change the same list and device.
                lock (_devicesLock)
                {
                    if (_currentDevice != null)
                    {
                        // Cleared before f.bv().cd(null), so the current device is already gone
                        // when that call runs.
                        _currentDevice = null;

                        f.bv().cd(null);
                    }

                    _devices.Clear();
                }
                _cWrapper.Invoke("NotifyConnectionArrived");

                Logger.Write("Jabra - No device attached");
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Jabra - onDeviceFailure caused by {0}", ex.Message));
            }
        }

        /// <summary>   Attaches a device. </summary>
        ///
        /// <param name="inDevices"></param>

        public void AttachDevice(List<string> inDevices)
        {
            string newDevice = string.Empty;
            List<string> others = new List<string>();

            //make sure two threads don't access devices lists at same time
            lock (_devicesLock)
            {
                //split events into main and others
                foreach (string devicePath in inDevices)
                {
                    if (string.IsNullOrEmpty(newDevice))
                    {
                        newDevice = devicePath;
                    }
                    else
                    {
                        others.Add(devicePath);
                    }
                }
                // The factory is created on first use and then reused for later attaches.
                if (_deviceFactory == null)
                {
                    _deviceFactory = new TelephonyDeviceFactory();
                }

                // If every path is empty, newDevice is still empty when it is passed here.
                ITelephonyDevice attachedDevice = _deviceFactory.CreateInstance(newDevice, others.ToArray(), null);

                // The throw leaves the lock and reaches the caller; nothing is added to the list.
                if (attachedDevice == null)
                {
                    throw new Exception("Failed to create device instance");
                }

                Logger.Write("Jabra - New device attached - " + attachedDevice.Name + " - " + attachedDevice.UsbDevicePath);

                //add the new device to the list of connected devices
                _devices.Add(attachedDevice);

                //if there's no current device, make this new device the current one
                if (_currentDevice == null)
                {
                    Logger.Write(string.Format("Jabra - Using device - {0} - {1}", attachedDevice.Name, attachedDevice.FirmwareVersion));
                    _currentDevice = attachedDevice;
                    _cWrapper.Invoke("NotifyConnectionConfigured");
                    f.bv().cd(_currentDevice);
                    MethodInvoker connectionArrivedMethod = new MethodInvoker(connectWithdevice);
                    // Hooks events asynchronously, so it may run after the lock has been released
                    // and a detach has hooked the fallback already; connectWithdevice takes the
                    // lock and unhooks first.
                    connectionArrivedMethod.BeginInvoke(null, null);
                }
            }
        }

        /// <summary>   Detach device. </summary>
        /// <param name="detachedDevices"></param>

        public void detachDevice(List<string> detachedDevices)
        {
            lock (_devicesLock)
            {
                ITelephonyDevice foundDevice = null;

                //find the Jabra device in the enumeration
                foreach (ITelephonyDevice device in _devices)
                {
                    if (detachedDevices.Contains(device.UsbDevicePath))
                    {
                         foundDevice = device;
                         break;
                    }
                }
 
                if (foundDevice != null)
                {
                    Logger.Write("Jabra - Detaching device - " + foundDevice.Name + " - " + foundDevice.UsbDevicePath);

                    //remove it from the list of devices
                    _devices.Remove(foundDevice);

                    //if it's the one we're using, select a new one to use, or remove it
                    if (_currentDevice != null && _currentDevice == foundDevice)
                    {
                        Logger.Write("Jabra - Detaching currently used device - " + foundDevice.Name);
                        _currentDevice = null;
                        _cWrapper.Invoke("NotifyDeviceDetached");

                        // Falls back to the earliest remaining device; with none, null is passed
                        // on below.
                        if (_devices.Count > 0)
                        {

                            _currentDevice = _devices[0];
                            Logger.Write("Jabra - Using device - " + _currentDevice.ProductId);
                            _cWrapper.Invoke("NotifyConnectionConfigured");
                        }
                        // Event handlers are hooked again on the new current device, and off-hook
                        // is reported as false.
                        f.bv().cd(_currentDevice);
                        connectWithdevice();
                        f.bv().cl(false);
                    }
                    ((IDisposable)foundDevice).Dispose();
                }
            }
        }

        /// <summary>   Connect with device. Adds event handlers to the current device after attaching and detaching commands, once each</summary>
        private void connectWithdevice()
        {
            lock (_devicesLock)
            {
                if( _currentDevice != null )
                {
                    _currentDevice.ButtonInput -= new EventHandler<ButtonInputEventArgs>(OnButtonInput);
                    _currentDevice.StateChanged -= new EventHandler<StateChangeEventArgs>(device_StateChanged);
                    _currentDevice.ButtonInput +=new EventHandler<ButtonInputEventArgs>(OnButtonInput);
                    _currentDevice.StateChanged += new EventHandler<StateChangeEventArgs>(device_StateChanged);
                }
            }
        } // end of connectWithdevice

        /// <summary>   Passes state changes of the current device on. </summary>
        private void device_StateChanged(object sender, StateChangeEventArgs e)
        {
            Logger.Write(string.Format("Jabra - State changed - {0}", e.State));
            // Only OffHook and Online are passed on; every other state is logged and ignored.
            switch (e.State)
            {
                case StateId.OffHook:
                    f.bv().cl(e.Value);
                    return;
                case StateId.Online:
                    f.bv().cm(e.Value);
                    return;
            }
        }

        /// <summary>   Passes button presses of a device on while events are accepted or the device is locked. </summary>
        private void OnButtonInput(object sender, ButtonInputEventArgs e)
        {
            lock (_devicesLock)
            {
                ITelephonyDevice device = sender as ITelephonyDevice;
                if (device == null)
                {
                    return;
                }
                string format = "Jabra - Button input from " + device.Name + " - {0} value {1} accepting {2} locked {3}";
                // A missing value is logged and passed on as true, that is, as pressed.
                Logger.Write(string.Format(format, e.Button, e.Value.GetValueOrDefault(true), isAcceptingEvents(), device.IsLocked));
                if (isAcceptingEvents() || device.IsLocked)
                {
                    try
                    {
                        switch (e.Button)
                        {
                            case ButtonId.OffHook:
                                f.bv().cf(e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Mute:
                                f.bv().ce();
                                break;
                            case ButtonId.Flash:
                                f.bv().cg();
                                break;
                            case ButtonId.Redial:
                                f.bv().ci();
                                break;
                            case ButtonId.Reject:
                                f.bv().ch();
                                break;
                            case ButtonId.Key0:
                                f.bv().cj('0', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key1:
                                f.bv().cj('1', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key2:
                                f.bv().cj('2', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key3:
                                f.bv().cj('3', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key4:
                                f.bv().cj('4', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key5:
                                f.bv().cj('5', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key6:
                                f.bv().cj('6', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key7:
                                f.bv().cj('7', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key8:
                                f.bv().cj('8', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.Key9:
                                f.bv().cj('9', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.KeyStar:
                                f.bv().cj('*', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.KeyPound:
                                f.bv().cj('#', e.Value.GetValueOrDefault(true));
                                break;
                            case ButtonId.KeyPlus:
                                // KeyPlus always passes false, whatever the device reports.
                                f.bv().cj('+', false);
                                break;
                            case ButtonId.Online:
                                f.bv().ck(e.Value.GetValueOrDefault(true));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("Jabra - Button input {0} failed: {1}", e.Button, ex.Message));
                    }
                }
                else
                {
                    Logger.Write("Jabra - Button input ignored");
                }
            }
        }
   } // end of class
}
