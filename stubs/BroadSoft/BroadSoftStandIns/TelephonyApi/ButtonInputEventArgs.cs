// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: a button press.
using System;

namespace TelephonyApi
{
    /// <summary>
    /// A button and its value: true when pressed (or off-hook), false when released (or on-hook),
    /// null when the button has no value.
    /// </summary>
    public class ButtonInputEventArgs : EventArgs
    {
        public ButtonInputEventArgs(ButtonId button, bool? value)
        {
            Button = button;
            Value = value;
        }

        public ButtonId Button { get; }

        public bool? Value { get; }
    }
}
