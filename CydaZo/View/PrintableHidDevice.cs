/*
 * Shows a USB HID device for display, using the given firmware version unless it is unknown, then
 * falling back to the base class value.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.View
{
	internal class PrintableHidDevice : PrintableDevice
	{
		private readonly FirmwareVersion firmware;

		public PrintableHidDevice(UsbHidDeviceInfo deviceInfo, FirmwareVersion firmware) : base(deviceInfo.Name, deviceInfo)
		{
			this.firmware = firmware;
		}

		public override string FirmwareVersion => firmware.IsUnknown ? base.FirmwareVersion : firmware.ToString();

	}
}
