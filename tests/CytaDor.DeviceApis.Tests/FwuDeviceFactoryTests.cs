/*
 * Writes an XML device catalogue and a JSON list of simulated devices into a per-instance
 * temporary folder, and points SimulatedDeviceList.PathVariable at the JSON so that simulated USB
 * services read it. The tests then run FwuDeviceFactory on attached simulated devices and the
 * catalogue: id lookups, device creation with values read over GnProtocol, refusal on a product
 * type mismatch, and recovery by update-mode ids. FirmwareUpdaterFactory is fed zip packages built
 * by Package. xUnit calls the constructor before and Dispose after each test, so the variable and
 * the folder are reset for every test.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.Factories;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs.Devices;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    /// <summary>
    /// The factory against a small catalogue, with devices from the simulated device file, and
    /// the updaters made for those devices.
    /// </summary>
    public class FwuDeviceFactoryTests : IDisposable
    {
        /// <summary>
        /// Each device pairs its normal USB ids with its update-mode ids and a protocol id. Headset
        /// One adds a primary address and a dockable headset, and Headset Two a productTypeId that
        /// differs from the device type its simulated counterpart reports.
        /// </summary>
        private const string Catalogue = @"<FenlarioDeviceFirmwareUpdateInfo>
  <device name='Headset One' usbVendorId='0x0B0E' usbProductId='0x2470' usbDfuVendorId='0x0B0E' usbDfuProductId='0x2471'>
    <primaryGnpAddress>1</primaryGnpAddress><fwUpdateProtocolId>1</fwUpdateProtocolId><hasDockableHeadset>true</hasDockableHeadset>
  </device>
  <device name='Headset Two' usbVendorId='0x0B0E' usbProductId='0x2480' usbDfuVendorId='0x0B0E' usbDfuProductId='0x2481' productTypeId='0x0311'>
    <fwUpdateProtocolId>4</fwUpdateProtocolId>
  </device>
  <device name='Earbuds' usbVendorId='0x0B0E' usbProductId='0x24A0' usbDfuVendorId='0x0B0E' usbDfuProductId='0x24A1'><fwUpdateProtocolId>7</fwUpdateProtocolId></device>
  <device name='Video Bar' usbVendorId='0x0B0E' usbProductId='0x3011' usbDfuVendorId='0x0B0E' usbDfuProductId='0x3012'><fwUpdateProtocolId>11</fwUpdateProtocolId></device>
  <device name='Office Headset' usbVendorId='0x0B0E' usbProductId='0x1113' usbDfuVendorId='0x0B0E' usbDfuProductId='0x1114'><fwUpdateProtocolId>4</fwUpdateProtocolId></device>
</FenlarioDeviceFirmwareUpdateInfo>";

        /// <summary>
        /// Each entry's ids match a catalogue device, and its "gnp" BASE block lists the requests
        /// the simulated device answers and the answers it gives. Headset One's serial number
        /// carries trailing NUL padding, and its reported version differs from the top-level one.
        /// </summary>
        private const string Devices = @"{ ""devices"": [
  { ""name"": ""Headset One"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x2470"", ""dfuProductId"": ""0x2471"", ""serialNumber"": ""SN1"",
    ""firmwareVersion"": ""1.0.0"", ""mode"": ""normal"", ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ],
    ""gnp"": { ""BASE"": { ""supports"": [ ""ID"", ""VERSION"" ], ""serialNumber"": ""SN1\u0000\u0000"", ""firmwareVersion"": ""1.16.2"" } } },
  { ""name"": ""Headset Two"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x2480"", ""dfuProductId"": ""0x2481"", ""serialNumber"": ""SN2"",
    ""firmwareVersion"": ""2.0.0"", ""mode"": ""normal"", ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ],
    ""gnp"": { ""BASE"": { ""supports"": [ ""VERSION"", ""TYPE"" ], ""deviceType"": ""00 03 12"" } } },
  { ""name"": ""Earbuds"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x24A0"", ""dfuProductId"": ""0x24A1"", ""serialNumber"": ""SN3"", ""firmwareVersion"": ""1.0.0"", ""mode"": ""normal"",
    ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ], ""gnp"": { ""BASE"": { ""supports"": [ ""VERSION"", ""FWU_PROTOCOL"", ""DFU_PID"" ], ""fwuProtocols"": [ 7 ] } } },
  { ""name"": ""Video Bar"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x3011"", ""dfuProductId"": ""0x3012"", ""serialNumber"": ""SN4"", ""firmwareVersion"": ""1.0.0"", ""mode"": ""normal"",
    ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ], ""gnp"": { ""BASE"": { ""supports"": [ ""VERSION"" ] } } },
  { ""name"": ""Office Headset"", ""vendorId"": ""0x0B0E"", ""productId"": ""0x1113"", ""dfuProductId"": ""0x1114"", ""serialNumber"": ""SN5"", ""firmwareVersion"": ""1.0.0"", ""mode"": ""normal"",
    ""collections"": [ { ""mainUsagePage"": ""0xFF30"", ""gnProtocol"": true } ], ""gnp"": { ""BASE"": { ""supports"": [ ""VERSION"" ] } } }
] }";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "DeviceApisTests-" + Guid.NewGuid().ToString("N"));
        private readonly IDeviceFwuInfoRepository catalogue;
        private readonly FwuDeviceFactory factory = new FwuDeviceFactory(NullLogger.Instance);
        private readonly FirmwareUpdaterFactory updaterFactory = new FirmwareUpdaterFactory(NullLogger.Instance, null);

        public FwuDeviceFactoryTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "DeviceInfo.xml"), Catalogue);
            File.WriteAllText(Path.Combine(folder, "devices.json"), Devices);
            // The variable must be set before any SimulatedUsbDeviceInfoService reads it; Attached
            // makes a new service on each call.
            Environment.SetEnvironmentVariable(SimulatedDeviceList.PathVariable, Path.Combine(folder, "devices.json"));
            catalogue = new DeviceInfoParser().LoadFrom(new[] { Path.Combine(folder, "DeviceInfo.xml") });
        }

        public void Dispose()
        {
            // Clearing the variable and deleting the folder also removes every package that
            // Package wrote during the test.
            Environment.SetEnvironmentVariable(SimulatedDeviceList.PathVariable, null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DeviceIsKnownByItsNormalOrItsUpdateModeIds()
        {
            // 0x2470 is Headset One's normal id, so only normal is set; 0x2481 is Headset Two's
            // update-mode id, so only dfu is set; 0x9999 matches no entry.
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

            // The update-mode id, protocol, address and dockable flag come from the catalogue. The
            // version is "1.16.2" from the GnProtocol answer, not "1.0.0" from the device list.
            Assert.Equal(new ProductId(0x2471), device.FirmwareUpdateModeProductId);
            Assert.Equal(FirmwareUpdateProtocolId.Dranebex, device.FirmwareUpdateProtocolId);
            Assert.Equal(Address.BASE, device.PrimaryGnpAddress);
            Assert.True(device.HasDockableHeadset);
            Assert.Equal("1.16.2", device.FirmwareVersion.ToString());
            // The serial read over GnProtocol is "SN1" followed by two NULs, and it must equal the
            // parsed "SN1", so the padding is dropped.
            Assert.Equal(SerialNumber.Parse("SN1"), device.GetSerialNumber((int)device.PrimaryGnpAddress));
        }

        [Fact]
        public void DeviceWhoseProductTypeDiffersFromTheCatalogueIsNotCreated()
        {
            // The mismatch yields null, not an exception.
            Assert.Null(factory.CreateFwuDevice(Attached(0x2480), catalogue));
        }

        [Fact]
        public void NackBecomesGnpNackException()
        {
            using FwuDevice device = factory.CreateFwuDevice(Attached(0x2470), catalogue);

            // Headset One's supports list names no camera request, and the call is expected to
            // throw GnpNackException.
            Assert.Throws<GnpNackException>(() => device.IsCameraBusy());
        }

        [Fact]
        public void RecoverableDeviceIsFoundByItsUpdateModeIds()
        {
            // Only the vendor id and the update-mode id are given, with no attached device, and
            // the name and protocol come from the matching catalogue entry.
            RecoverableDevice device = factory.CreateRecoverableDevice(VendorId.Fenlario, new ProductId(0x2481), catalogue);

            Assert.Equal("Headset Two", device.Name);
            Assert.Equal(FirmwareUpdateProtocolId.Sitel, device.FirmwareUpdateProtocolId);
        }

        /// <summary>
        /// Two updaters of one kind for the same package, the first disposed while the second is
        /// still in use: the second keeps its unpacked files.
        /// </summary>
        [Theory]
        [InlineData(0x24A0, "<TargetUsbProductId>0x24A1</TargetUsbProductId><FirmwareFile filename='app.img' contentId='FirmwareApp' targetId='SenseiQFlash' />")]
        [InlineData(0x3011, "<TargetUsbProductId>0x3012</TargetUsbProductId><FirmwareFile filename='app.img' contentId='Firmware' />")]
        public void DisposedUpdaterLeavesTheFilesOfAnother(int productId, string files)
        {
            // The two cases are Earbuds and Video Bar, with catalogue protocols 7 and 11, each
            // with one file whose target id is its device's update-mode id.
            string package = Package("<MainVersion>2.0.0</MainVersion>" + files);
            using FwuDevice device = factory.CreateFwuDevice(Attached(productId), catalogue);
            // The first updater is not in a using declaration, so it can be disposed partway
            // through while the second stays live.
            IFirmwareUpdater first = updaterFactory.GetFirmwareUpdater(device, package);
            using IFirmwareUpdater second = updaterFactory.GetFirmwareUpdater(device, package);

            first.Dispose();

            // The first file's Filename is a path into the second updater's unpacked files, which
            // must survive the first one's Dispose.
            Assert.True(File.Exists(second.BuildVectorInfo.FirmwareFiles[0].Filename));
        }

        /// <summary>
        /// A bootloader package for a device whose update-mode product id the bootloader updater
        /// does not know: StartUpdate keeps that refusal.
        /// </summary>
        [Fact]
        public void BootloaderUpdaterStartKeepsItsRefusal()
        {
            // Closes each FirmwareFile element and is reused for all three files.
            const string Attributes = " version='2.0.0' sitelHidFwuTargetId='0' targetGnpAddress='1' updateOrder='1' />";
            // 0x1114 is Office Headset's update-mode id; the package holds an application, an
            // esuite file and a bootloader, and a bootloader threshold version.
            string package = Package("<MainVersion>2.0.0</MainVersion><TargetUsbProductId>0x1114</TargetUsbProductId><BootloaderUpdateThresholdVersion>2.0.0</BootloaderUpdateThresholdVersion>"
                + "<FirmwareFile filename='app.img' contentId='Firmware'" + Attributes + "<FirmwareFile filename='esuite.bin' contentId='EsuiteUpdateFile'" + Attributes
                + "<FirmwareFile filename='bootloader.bin' contentId='BootloaderBinaryFile'" + Attributes);
            using FwuDevice device = factory.CreateFwuDevice(Attached(0x1113), catalogue);
            using IFirmwareUpdater updater = updaterFactory.GetFirmwareUpdater(device, package);

            Assert.IsType<SitelBootloaderAndFirmwareUpdater>(updater);
            // A false return alone is not enough: PreconditionStatus must still show
            // IncompatibleProduct after StartUpdate.
            Assert.False(updater.StartUpdate());
            Assert.Equal(PreconditionStatusCode.IncompatibleProduct, updater.PreconditionStatus);
        }

        /// <summary>
        /// A package with the manifest and the files it names.
        /// </summary>
        private string Package(string manifest)
        {
            // A GUID name lets one test build several packages in the shared folder.
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".zip");
            using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
            // Every filename='...' in the manifest becomes an entry holding "2.0.0\n" (for example
            // "filename='app.img'" gives entry app.img), and BuildVector.xml wraps the manifest in
            // its root element, so every file the manifest names exists.
            foreach ((string name, string content) in Regex.Matches(manifest, "filename='([^']+)'").Select(m => (m.Groups[1].Value, "2.0.0\n"))
                .Append(("BuildVector.xml", "<BuildVector>" + manifest + "</BuildVector>")))
            {
                // Each writer is disposed at the end of its pass, closing its entry before the
                // next CreateEntry, because a ZipArchive in Create mode allows only one open
                // entry.
                using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                writer.Write(content);
            }

            // The using declaration disposes the archive as the method returns, so the zip is
            // complete before the caller uses the path.
            return path;
        }

        private static UsbHidDeviceInfo Attached(int productId)
        {
            // Single throws unless exactly one simulated device has that product id.
            return new SimulatedUsbDeviceInfoService().GetAttachedHidDevices(VendorId.Fenlario).Single(d => d.ProductId.Value == productId);
        }
    }
}
