// Stand-in for a headset attached over USB, behind the telephony device API stand-in: it keeps the
// state the plug-in sets, prints every call it gets, and raises the button presses and state
// changes that HeadsetConsole (or a test) gives it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelephonyApi
{
    /// <summary>
    /// A simulated headset with hold, caller id and busylight support and a keypad.
    /// </summary>
    public class SimulatedHeadset : ITelephonyDevice
    {
        private static readonly List<SimulatedHeadset> open = new List<SimulatedHeadset>();
        private readonly Dictionary<PhoneNumberId, string> phoneNumbers = new Dictionary<PhoneNumberId, string>();
        private readonly object sync = new object();
        private bool disposed;

        public SimulatedHeadset(string usbDevicePath, string[] secondaryPaths)
        {
            UsbDevicePath = usbDevicePath;
            SecondaryPaths = secondaryPaths ?? new string[0];
            phoneNumbers[PhoneNumberId.FireAlarmNumber] = Environment.GetEnvironmentVariable("HEADSET_FIRE_ALARM_NUMBER") ?? "112";
            lock (open)
            {
                open.Add(this);
            }
            Print("opened at " + usbDevicePath);
        }

        /// <summary>
        /// The most recently opened headset that is not yet disposed, or null.
        /// </summary>
        public static SimulatedHeadset Current
        {
            get
            {
                lock (open)
                {
                    return open.LastOrDefault();
                }
            }
        }

        public string Name => "Simulated Headset";
        public string FirmwareVersion => "1.0.0";
        public string UsbDevicePath { get; }
        public string[] SecondaryPaths { get; }
        public ushort ProductId => 0x0001;

        public bool IsLocked { get; private set; }
        public bool IsCallOnHoldSupported => true;
        public bool IsCallerIdSupported => true;
        public bool IsSetBusylightSupported => true;
        public bool IsBusylightOn { get; private set; }
        public bool IsMicrophoneMuted { get; private set; }
        public bool IsDisposed => disposed;

        /// <summary>Off-hook as last set by the program.</summary>
        public bool IsOffHook { get; private set; }
        public bool IsRinging { get; private set; }
        public bool IsOnHold { get; private set; }
        public string CallerId { get; private set; } = string.Empty;

        /// <summary>True once a program listens to the buttons.</summary>
        public bool HasButtonListeners => ButtonInput != null;

        public event EventHandler<StateChangeEventArgs> StateChanged;
        public event EventHandler<ButtonInputEventArgs> ButtonInput;

        /// <summary>
        /// Only one program at a time can hold a headset's lock; this headset has only the one
        /// program, so a lock fails only once the device is gone.
        /// </summary>
        public bool Lock()
        {
            lock (sync)
            {
                Print("Lock() -> " + !disposed);
                if (disposed) return false;
                IsLocked = true;
                return true;
            }
        }

        public bool Unlock()
        {
            lock (sync)
            {
                var wasLocked = IsLocked;
                IsLocked = false;
                Print("Unlock() -> " + wasLocked);
                return wasLocked;
            }
        }

        public void SetHookState(bool offHook)
        {
            IsOffHook = offHook;
            Print($"SetHookState({offHook}) -> {(offHook ? "off hook" : "on hook")}");
        }

        public void SetRinger(bool ringing)
        {
            IsRinging = ringing;
            Print($"SetRinger({ringing}) -> {(ringing ? "ringing" : "ringer off")}");
        }

        public void SetCallOnHold(bool onHold)
        {
            IsOnHold = onHold;
            Print($"SetCallOnHold({onHold})");
        }

        public void SetCallerId(string callerId)
        {
            CallerId = callerId ?? string.Empty;
            Print($"SetCallerId(\"{callerId}\") -> display shows {callerId}");
        }

        public void SetMicrophoneMuted(bool muted)
        {
            IsMicrophoneMuted = muted;
            Print($"SetMicrophoneMuted({muted}) -> microphone {(muted ? "muted" : "live")}");
        }

        public void SetBusylightState(bool on)
        {
            IsBusylightOn = on;
            Print($"SetBusylightState({on})");
        }

        public string GetPhoneNumber(PhoneNumberId id)
        {
            string number;
            phoneNumbers.TryGetValue(id, out number);
            Print($"GetPhoneNumber({id}) -> {number}");
            return number;
        }

        /// <summary>Stores a number in the headset, as its settings tool would.</summary>
        public void StorePhoneNumber(PhoneNumberId id, string number)
        {
            phoneNumbers[id] = number;
            Print($"stored {id} = {number}");
        }

        /// <summary>The user presses (true) or releases (false) a button.</summary>
        public void Press(ButtonId button, bool? value)
        {
            Print($"button {button} = {(value.HasValue ? value.ToString() : "(none)")}");
            ButtonInput?.Invoke(this, new ButtonInputEventArgs(button, value));
        }

        /// <summary>The headset reports one of its states.</summary>
        public void ChangeState(StateId state, bool value)
        {
            Print($"state {state} = {value}");
            StateChanged?.Invoke(this, new StateChangeEventArgs(state, value));
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                IsLocked = false;
            }
            lock (open)
            {
                open.Remove(this);
            }
            Print("Dispose() -> closed");
        }

        private void Print(string what)
        {
            Console.WriteLine("[headset] " + what);
        }
    }
}
