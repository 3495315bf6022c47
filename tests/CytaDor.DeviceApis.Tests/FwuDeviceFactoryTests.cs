using System;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs.Devices;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    /// <summary>
    /// The factory against a small catalogue, with devices from the simulated device file.
    /// </summary>
    public class FwuDeviceFactoryTests : IDisposable
    {
        private const string Catalogue = @"<FenlarioDeviceFirmwareUpdateInfo>
  <device name='Headset One' usbVendorId='0x0B0E' usbProductId='0x2470' usbDfuVendorId='0x0B0E' usbDfuProductId='0x2471'>
    <primaryGnpAddress>1</primaryGnpAddress><fwUpdateProtocolId>1</fwUpdateProtocolId><hasDockableHeadset>true</hasDockableHeadset>
  </device>
  <device name='Headset Two' usbVendorId='0x0B0E' usbProductId='0x2480' usbDfuVendorId='0x0B0E' usbDfuProductId='0x2481' productTypeId='0x0311'>
    <fwUpdateProtocolId>4</fwUpdateProtocolId>
  </device>
</FenlarioDeviceFirmwareUpdateInfo>";

        private const string Devices = @"{ ""devices"": [
  { ""name"": ""Headset One"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x2470"", ""dfuProductId"": ""0x2471"", ""serialNumber"": ""SN1"",
    ""firmwareVersion"": ""1.0.0"", ""mode"": ""normal"", ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ],
    ""gnp"": { ""BASE"": { ""supports"": [ ""ID"", ""VERSION"" ], ""serialNumber"": ""SN1\u0000\u0000"", ""firmwareVersion"": ""1.16.2"" } } },
  { ""name"": ""Headset Two"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x2480"", ""dfuProductId"": ""0x2481"", ""serialNumber"": ""SN2"",
    ""firmwareVersion"": ""2.0.0"", ""mode"": ""normal"", ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ],
    ""gnp"": { ""BASE"": { ""supports"": [ ""VERSION"", ""TYPE"" ], ""deviceType"": ""00 03 12"" } } }
] }";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "DeviceApisTests-" + Guid.NewGuid().ToString("N"));
        private readonly IDeviceFwuInfoRepository catalogue;
        private readonly FwuDeviceFactory factory = new FwuDeviceFactory(NullLogger.Instance);

        public FwuDeviceFactoryTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "DeviceInfo.xml"), Catalogue);
            File.WriteAllText(Path.Combine(folder, "devices.json"), Devices);
            Environment.SetEnvironmentVariable(SimulatedDeviceList.PathVariable, Path.Combine(folder, "devices.json"));
            catalogue = new DeviceInfoParser().LoadFrom(new[] { Path.Combine(folder, "DeviceInfo.xml") });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(SimulatedDeviceList.PathVariable, null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DeviceIsKnownByItsNormalOrItsUpdateModeIds()
        {
            Assert.True(factory.IsKnownDevice(VendorId.Fenlario, new ProductId(0x2470), out bool normal, out bool dfu, catalogue));
            Assert.True(normal && !dfu);
            Assert.True(factory.IsKnownDevice(VendorId.Fenlario, new ProductId(0x2481), out normal, out dfu, catalogue));
            Assert.True(!normal && dfu);
            Assert.False(factory.IsKnownDevice(VendorId.Fenlario, new ProductId(0x9999), out _, out _, catalogue));
        }

        [Fact]
        public void CreatedDeviceCarriesCatalogueDataAndAnswersOverGnProtocol()
        {
            using FwuDevice device = factory.CreateFwuDevice(Attached(0x2470), catalogue);

            Assert.Equal(new ProductId(0x2471), device.FirmwareUpdateModeProductId);
            Assert.Equal(FirmwareUpdateProtocolId.Dranebex, device.FirmwareUpdateProtocolId);
            Assert.Equal(Address.BASE, device.PrimaryGnpAddress);
            Assert.True(device.HasDockableHeadset);
            Assert.Equal("1.16.2", device.FirmwareVersion.ToString());
            Assert.Equal(SerialNumber.Parse("SN1"), device.GetSerialNumber((int)device.PrimaryGnpAddress));
        }

        [Fact]
        public void DeviceWhoseProductTypeDiffersFromTheCatalogueIsNotCreated()
        {
            Assert.Null(factory.CreateFwuDevice(Attached(0x2480), catalogue));
        }

        [Fact]
        public void NackBecomesGnpNackException()
        {
            using FwuDevice device = factory.CreateFwuDevice(Attached(0x2470), catalogue);

            Assert.Throws<GnpNackException>(() => device.IsCameraBusy());
        }

        [Fact]
        public void RecoverableDeviceIsFoundByItsUpdateModeIds()
        {
            RecoverableDevice device = factory.CreateRecoverableDevice(VendorId.Fenlario, new ProductId(0x2481), catalogue);

            Assert.Equal("Headset Two", device.Name);
            Assert.Equal(FirmwareUpdateProtocolId.Sitel, device.FirmwareUpdateProtocolId);
        }

        private static UsbHidDeviceInfo Attached(int productId)
        {
            return new SimulatedUsbDeviceInfoService().GetAttachedHidDevices(VendorId.Fenlario).Single(d => d.ProductId.Value == productId);
        }
    }
}
