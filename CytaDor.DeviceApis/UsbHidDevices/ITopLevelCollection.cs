using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// One HID top level collection of an opened device; reports are read and written through it
    /// while it is open.
    /// </summary>
    public interface ITopLevelCollection : IDisposable
    {
        int MainUsagePage { get; }

        bool IsOpen { get; }

        void Open();

        void Close();

        bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType);

        void SetHidButtonOutput(int usagePage, int usage, bool value);

        void SetHidValueArrayOutput(int usagePage, int usage, byte[] value);

        bool GetHidButtonFeature(int usagePage, int usage);

        void SetHidButtonFeature(int usagePage, int usage, bool value);
    }
}
