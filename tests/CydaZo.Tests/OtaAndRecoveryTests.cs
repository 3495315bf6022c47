/*
 * Covers updates from ota-devices.json that go through another device or through update mode: a
 * headset updated through its dongle, earbuds, a base already in update mode and a hub that is put
 * into it. Packages come from the local Package helper, which lets each test pick the contentId
 * and targetId of the single firmware file. Several cases expect 37 and a device left in update
 * mode when running on ARM.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace CydaZo.Tests
{
    public class OtaAndRecoveryTests : IDisposable
    {
        private readonly UpdateFolder folder = new UpdateFolder("ota-devices.json");

        /// <summary>
        /// On an ARM machine FwuManager refuses the Dranebex protocol, which recovery and the hub use.
        /// </summary>
        private static bool Arm => RuntimeInformation.OSArchitecture.ToString().StartsWith("Arm", StringComparison.OrdinalIgnoreCase);

        public void Dispose() => folder.Dispose();

        [Fact]
        public void HeadsetIsUpdatedThroughItsDongle()
        {
            // The headset is found by its serial number, and afterwards it is listed with the
            // dongle's instance path and the new version.
            var run = CydaZoRun.Start("-f", Package("3.1.0", "2468", "FirmwareApp", "SenseiQFlash"), "-esn", "SIMWH30004");

            Assert.Equal(0, run.ExitCode);
            Assert.EndsWith("100%  complete", run.Output.Trim());
            Assert.Matches(@"Fenlario Wireless Headset\s+0B0E\s+2467\s+USB\\VID_0B0E&PID_245D\\SIMDG30003\s+3.1.0", CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void UsbOverTheAirDeviceIsUpdatedAndMustGoInItsCradle()
        {
            // The version is written, yet the exit code is 28.
            var run = CydaZoRun.Start("-f", Package("1.3.0", "24A1", "FirmwareApp", "SenseiQFlash"), "-p", "24A0");

            Assert.Equal(28, run.ExitCode);
            Assert.Matches(@"Fenlario Earbuds\s+0B0E\s+24A0\s+USB\\VID_0B0E&PID_24A0\\SIMEB40005\s+1.3.0", CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void DeviceInUpdateModeIsRecovered()
        {
            // -dfupid picks a device that is already in update mode (2300). After the update it
            // reappears as 2301.
            var run = CydaZoRun.Start("-f", Package("2.1.0", "2300", "Firmware", "Base"), "-dfupid", "2300");

            Assert.Equal(Arm ? 37 : 0, run.ExitCode);
            Assert.Matches(Arm ? @"Device in firmware update mode.\s+0B0E\s+2300" : @"Fenlario Office Base\s+0B0E\s+2301\s+USB\\VID_0B0E&PID_2301\\SIMOB80009\s+2.1.0",
                CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void DeskHubIsPutInUpdateModeAndUpdated()
        {
            // The hub is found by 4040, so the program itself has to put it into update mode
            // (4041) first.
            var run = CydaZoRun.Start("-f", Package("1.0.0", "4041", "Firmware", "Base"), "-p", "4040");

            Assert.Equal(Arm ? 37 : 0, run.ExitCode);
            Assert.Matches(Arm ? @"Device in firmware update mode.\s+0B0E\s+4041" : @"Fenlario Desk Hub\s+0B0E\s+4040\s+USB\\VID_0B0E&PID_3011\\SIMVB60007\s+1.0.0",
                CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void SameVersionIsWrittenOnlyWithAllTargets()
        {
            string package = Package("3.0.7", "2468", "FirmwareApp", "SenseiQFlash");

            var run = CydaZoRun.Start("-f", package, "-esn", "SIMWH30004");

            // The package has the headset's current version, so it is refused with 22 before any
            // "updating" progress is printed. -alltargets lets the same package through.
            Assert.Equal(22, run.ExitCode);
            Assert.DoesNotContain("updating", run.Output);
            Assert.Equal(0, CydaZoRun.Start("-f", package, "-esn", "SIMWH30004", "-alltargets").ExitCode);
        }

        /// <summary>
        /// Three other serial numbers are refused with 29, 30 and 11. A package targeting 24A1
        /// instead of the headset's 2468 gives 6.
        /// </summary>
        [Theory]
        [InlineData("SIMWH30014", "2468", 29)]
        [InlineData("SIMWH30024", "2468", 30)]
        [InlineData("SIMWH30034", "2468", 11)]
        [InlineData("SIMWH30004", "24A1", 6)]
        public void RefusedHeadsetUpdateLeavesItsVersion(string serialNumber, string dfuProductId, int exitCode)
        {
            var run = CydaZoRun.Start("-f", Package("3.1.0", dfuProductId, "FirmwareApp", "SenseiQFlash"), "-esn", serialNumber);

            Assert.Equal(exitCode, run.ExitCode);
            Assert.DoesNotContain("3.1.0", CydaZoRun.Start("-attached").Output);
        }

        /// <summary>
        /// The image names the same product id as the manifest's TargetUsbProductId, so only
        /// contentId and targetId vary between tests.
        /// </summary>
        private string Package(string version, string dfuProductId, string contentId, string targetId) => folder.Package(
            $"<MainVersion>{version}</MainVersion><TargetUsbProductId>0x{dfuProductId}</TargetUsbProductId>" +
            $"<FirmwareFile filename=\"app.bin\" contentId=\"{contentId}\" targetId=\"{targetId}\" version=\"{version}\" />",
            ("app.bin", UpdateFolder.Image(version, dfuProductId)));
    }
}
