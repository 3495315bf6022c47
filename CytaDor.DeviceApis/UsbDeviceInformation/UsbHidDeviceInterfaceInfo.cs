namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// One HID top level collection of a device.
    /// </summary>
    public class UsbHidDeviceInterfaceInfo
    {
        public UsbHidDeviceInterfaceInfo(int mainUsagePage, bool isGnProtocolSupported)
        {
            MainUsagePage = mainUsagePage;
            IsGnProtocolSupported = isGnProtocolSupported;
        }

        public int MainUsagePage { get; }

        /// <summary>
        /// True when GN protocol packets travel over this collection's reports.
        /// </summary>
        public bool IsGnProtocolSupported { get; }
    }
}
