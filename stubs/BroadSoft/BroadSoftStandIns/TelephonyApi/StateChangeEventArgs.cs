// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: a state change.
using System;

namespace TelephonyApi
{
    /// <summary>
    /// A headset state and its new value.
    /// </summary>
    public class StateChangeEventArgs : EventArgs
    {
        public StateChangeEventArgs(StateId state, bool value)
        {
            State = state;
            Value = value;
        }

        public StateId State { get; }

        public bool Value { get; }
    }
}
