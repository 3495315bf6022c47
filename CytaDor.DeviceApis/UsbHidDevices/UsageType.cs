namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The kind of a HID usage: an on/off button or a value (array).
    /// </summary>
    public enum UsageType
    {
        Button,
        Value
    }
}
