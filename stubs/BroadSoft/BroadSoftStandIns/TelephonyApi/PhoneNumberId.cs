// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: the numbers a headset stores.
namespace TelephonyApi
{
    /// <summary>
    /// A phone number stored in the headset.
    /// </summary>
    public enum PhoneNumberId
    {
        FireAlarmNumber,
    }
}
