// Stand-in for the headset maker's telephony device API (written from what the plug-in calls), under a
// neutral namespace: the buttons a headset reports.
namespace TelephonyApi
{
    /// <summary>
    /// A button on the headset or its keypad.
    /// </summary>
    public enum ButtonId
    {
        hookSwitch,
        microphoneMute,
        redial,
        rejectCall,
        flash,
        fireAlarm,
        phoneKey0,
        phoneKey1,
        phoneKey2,
        phoneKey3,
        phoneKey4,
        phoneKey5,
        phoneKey6,
        phoneKey7,
        phoneKey8,
        phoneKey9,
        phoneKeyStar,
        phoneKeyOctothorpe,
        phoneKeyAccents,
        phoneClearDisplay,
    }
}
