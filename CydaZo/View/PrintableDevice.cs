using CydaZo.Devices.Matching;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.View
{
	/// <summary>
	/// One row of the attached-device table.
	/// </summary>
	public class PrintableDevice
	{
		private readonly CytaDor.DeviceApis.UsbDeviceInformation.FirmwareVersion firmware;

		public PrintableDevice(string name, UsbDeviceInfo deviceInfo)
			: this(name, deviceInfo.VendorId, deviceInfo.ProductId, deviceInfo.DeviceInstanceId, null)
		{
		}

		public PrintableDevice(MatchingDevice device)
			: this(device.Name, device.VendorId, device.ProductId, device.DeviceInstanceId, device.FirmwareVersion)
		{
		}

		public PrintableDevice(string name, VendorId vendorId, ProductId productId, DeviceInstanceId deviceInstanceId, CytaDor.DeviceApis.UsbDeviceInformation.FirmwareVersion firmware)
		{
			Name = name;
			Vid = vendorId.Value;
			Pid = productId.Value;
			DeviceInstanceId = deviceInstanceId;
			this.firmware = firmware;
		}

		public string Name { get; }
		public int Vid { get; }
		public int Pid { get; }
		public DeviceInstanceId DeviceInstanceId { get; }

		/// <summary>
		/// "Unknown" when the version was not read or the device does not know it.
		/// </summary>
		public virtual string FirmwareVersion => firmware == null || firmware.IsUnknown ? "Unknown" : firmware.ToString();
	}
}
