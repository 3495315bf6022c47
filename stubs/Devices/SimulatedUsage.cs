// Stand-in for one usage in the HID reports of a simulated device.
using CytaDor.DeviceApis.UsbHidDevices;

namespace Stubs.Devices
{
    /// <summary>
    /// One usage; setting a button with EntersFwuMode puts the device in DFU mode.
    /// </summary>
    public class SimulatedUsage
    {
        public string UsagePage { get; set; }

        public string Usage { get; set; }

        public UsageType Type { get; set; }

        public ReportType Report { get; set; }

        public bool EntersFwuMode { get; set; }
    }
}
