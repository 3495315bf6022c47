// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: the states a headset reports.
namespace TelephonyApi
{
    /// <summary>
    /// A state the headset reports when it changes.
    /// </summary>
    public enum StateId
    {
        lineBusy,
        offHook,
    }
}
