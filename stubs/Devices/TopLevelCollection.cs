// Stand-in for HID report I/O with one top level collection of a device (the operating system's
// HID stack): reads and writes the usages of a simulated device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Stubs.Devices;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// One top level collection of a simulated device. Opening it fails once the device is gone.
    /// Button values live as long as this object; setting a button marked EntersFwuMode puts the
    /// device in DFU mode.
    /// </summary>
    public class TopLevelCollection : ITopLevelCollection
    {
        private readonly UsbHidDevice device;
        private readonly Dictionary<(int, int), bool> buttons = new Dictionary<(int, int), bool>();

        public TopLevelCollection(UsbHidDeviceInterfaceInfo interfaceInfo, UsbHidDevice device)
        {
            this.MainUsagePage = interfaceInfo.MainUsagePage;
            this.device = device;
        }

        public int MainUsagePage { get; }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            FindCollection(SimulatedDeviceList.Load());
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Dispose()
        {
            Close();
        }

        public bool IsLyncCertified()
        {
            return FindCollection(SimulatedDeviceList.Load()).LyncCertified;
        }

        public bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            return FindUsage(SimulatedDeviceList.Load(), usagePage, usage, usageType, reportType) != null;
        }

        public void SetHidButtonOutput(int usagePage, int usage, bool value)
        {
            SetButton(usagePage, usage, ReportType.Output, value);
        }

        public void SetHidValueArrayOutput(int usagePage, int usage, byte[] value)
        {
            RequireUsage(SimulatedDeviceList.Load(), usagePage, usage, UsageType.Value, ReportType.Output);
        }

        public bool GetHidButtonFeature(int usagePage, int usage)
        {
            RequireUsage(SimulatedDeviceList.Load(), usagePage, usage, UsageType.Button, ReportType.Feature);
            return buttons.TryGetValue((usagePage, usage), out bool value) && value;
        }

        public void SetHidButtonFeature(int usagePage, int usage, bool value)
        {
            SetButton(usagePage, usage, ReportType.Feature, value);
        }

        private void SetButton(int usagePage, int usage, ReportType reportType, bool value)
        {
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedUsage found = RequireUsage(devices, usagePage, usage, UsageType.Button, reportType);
                buttons[(usagePage, usage)] = value;
                if (found.EntersFwuMode && value)
                {
                    FindDevice(devices).Mode = "dfu";
                    return true;
                }

                return false;
            });
        }

        private SimulatedUsage RequireUsage(List<SimulatedDevice> devices, int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("The top level collection is not open.");
            }

            return FindUsage(devices, usagePage, usage, usageType, reportType)
                ?? throw new ArgumentException($"The collection has no {usageType} {reportType} usage 0x{usagePage:X4}/0x{usage:X4}.");
        }

        private SimulatedUsage FindUsage(List<SimulatedDevice> devices, int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            return FindCollection(devices).Usages.FirstOrDefault(u =>
                SimulatedDevice.ParseId(u.UsagePage) == usagePage && SimulatedDevice.ParseId(u.Usage) == usage && u.Type == usageType && u.Report == reportType);
        }

        private SimulatedCollection FindCollection(List<SimulatedDevice> devices)
        {
            return FindDevice(devices).FindCollection(MainUsagePage)
                ?? throw new IOException($"The device has no top level collection with main usage page 0x{MainUsagePage:X4}.");
        }

        private SimulatedDevice FindDevice(List<SimulatedDevice> devices)
        {
            return devices.FirstOrDefault(d => d.IsHid && d.InstanceId.ToString() == device.DeviceInstanceId)
                ?? throw new IOException($"The HID device {device.DeviceInstanceId} is not attached.");
        }
    }
}
