/*
 * Shows a PanaCast USB device for display, asking the device for its firmware version through a
 * new API instance on first access and caching the answer.
 */
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;

namespace CydaZo.View
{
	internal class PrintablePanaCastDevice : PrintableDevice
	{
		private readonly UsbDeviceInfo deviceInfo;
		private readonly IPanaCastApiFactory panaCastApiFactory;
		private string firmwareVersion;

		public PrintablePanaCastDevice(UsbDeviceInfo deviceInfo, IPanaCastApiFactory panaCastApiFactory) : base("Fenlario PanaCast", deviceInfo)
		{
			this.deviceInfo = deviceInfo;
			this.panaCastApiFactory = panaCastApiFactory;
		}

		/// <summary>
		/// Once a non-null string is cached, even the fallback, the device is not queried again.
		/// </summary>
		public override string FirmwareVersion => firmwareVersion ?? (firmwareVersion = GetFirmwareVersion());

		private string GetFirmwareVersion()
		{
			try
			{
				using (var api = panaCastApiFactory.CreateApi())
				{
					return api.GetFirmwareVersion(deviceInfo.DeviceInstanceId.SerialNumber.Value).FirmwareVersion.ToString();
				}
			}
			catch (Exception)
			{
				// Any exception while creating the API or querying the device returns the base
				// class value instead.
				return base.FirmwareVersion;
			}
		}
	}
}
