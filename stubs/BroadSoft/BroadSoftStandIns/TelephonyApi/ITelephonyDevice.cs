// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: one attached headset.
using System;

namespace TelephonyApi
{
    /// <summary>
    /// A headset as the plug-in drives it: identity, the lock that gives one program the device
    /// for a call, the call indicators it sets, and the buttons and states it reports.
    /// </summary>
    public interface ITelephonyDevice : IDisposable
    {
        string Name { get; }
        string FirmwareVersion { get; }
        string UsbDevicePath { get; }
        ushort ProductId { get; }

        bool IsLocked { get; }
        bool Lock();
        bool Unlock();

        bool IsCallOnHoldSupported { get; }
        bool IsCallerIdSupported { get; }
        bool IsSetBusylightSupported { get; }
        bool IsBusylightOn { get; }
        bool IsMicrophoneMuted { get; }

        void SetHookState(bool offHook);
        void SetRinger(bool ringing);
        void SetCallOnHold(bool onHold);
        void SetCallerId(string callerId);
        void SetMicrophoneMuted(bool muted);
        void SetBusylightState(bool on);
        string GetPhoneNumber(PhoneNumberId id);

        event EventHandler<StateChangeEventArgs> StateChanged;
        event EventHandler<ButtonInputEventArgs> ButtonInput;
    }
}
