namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The HID report a usage travels in.
    /// </summary>
    public enum ReportType
    {
        Input,
        Output,
        Feature
    }
}
