/*
 * Updates simulated cameras from cameras.json using plain image files instead of zip packages, and
 * tests PanaCastRebootChecker on its own. The constructor builds a private temporary folder and
 * points the simulated-devices variable at its copy of the device file; Dispose clears the
 * variable and deletes the folder. An image's first line holds its version, and blank.img has
 * none.
 */
using System;
using System.IO;
using System.Threading;
using CydaZo.PanaCast;
using Stubs.Devices;
using Xunit;

namespace CydaZo.Tests
{
    public class PanaCastUpdateTests : IDisposable
    {
        private const string DevicesVariable = "CYDAZO_SIMULATED_DEVICES";

        private readonly string folder = Directory.CreateTempSubdirectory("cydazo-panacast-").FullName;

        public PanaCastUpdateTests()
        {
            File.Copy(CydaZoRun.DataFile("cameras.json"), Path.Combine(folder, "devices.json"));
            File.WriteAllText(Path.Combine(folder, "4.2.0.img"), "4.2.0\n");
            File.WriteAllText(Path.Combine(folder, "blank.img"), "no version here\n");
            Environment.SetEnvironmentVariable(DevicesVariable, Path.Combine(folder, "devices.json"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DevicesVariable, null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpdateGivesTheCameraTheImagesVersion()
        {
            var run = CydaZoRun.Start("-f", Path.Combine(folder, "4.2.0.img"), "-p", "0010");

            Assert.Equal(0, run.ExitCode);
            // The whole output must be exactly these three progress lines, in this order.
            Assert.Equal("0%  starting..|100%  updating..|100%  complete", run.Output.Trim().ReplaceLineEndings("|"));
            Assert.Matches(@"USB\\VID_2B93&PID_0010\\SIMPC00001\s+4.2.0", CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void RebootCheckerWaitsOutEachReboot()
        {
            var camera = new SimulatedPanaCastApi();
            // Both the checker and the camera in this test are created directly, without running
            // the program.
            using var checker = new PanaCastRebootChecker(new SimulatedPanaCastApiFactory(), TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(2));

            // Two rounds run, so the checker must also wait out a second reboot after it has seen
            // the first one finish.
            for (int update = 0; update < 2; update++)
            {
                camera.UpdateFirmware("SIMPC00001", Path.Combine(folder, "4.2.0.img"));
                checker.WaitForRebootComplete("SIMPC00001");
                // The version is read only after WaitForRebootComplete returns, so the test fails
                // if the checker returns before the camera is back with 4.2.0.
                Assert.Equal(new Version(4, 2, 0), camera.GetFirmwareVersion("SIMPC00001").FirmwareVersion);
                Thread.Sleep(TimeSpan.FromSeconds(2)); // the camera stays up a while before the next update
            }
        }

        /// <summary>
        /// The cases are an unknown serial number (40), an image file that doesn't exist (4), and
        /// an image without a version (18).
        /// </summary>
        [Theory]
        [InlineData("SIMPC00002", "4.2.0.img", 40)]
        [InlineData("SIMPC00001", "missing.img", 4)]
        [InlineData("SIMPC00001", "blank.img", 18)]
        public void RefusedUpdateLeavesTheVersion(string serialNumber, string image, int exitCode)
        {
            var run = CydaZoRun.Start("-f", Path.Combine(folder, image), "-esn", serialNumber);

            Assert.Equal(exitCode, run.ExitCode);
            // Apart from progress lines, exactly one non-empty line must be printed: the message
            // for the refusal.
            Assert.Single(run.Output.Split('\n'), line => line.Length > 0 && !line.Contains('%'));
            Assert.Matches(serialNumber + @"\s+4.1.0", CydaZoRun.Start("-attached").Output);
        }
    }
}
