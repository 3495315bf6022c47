/*
 * Runs the CydaZo command line through CydaZoRun against simulated devices read from the file
 * named in CYDAZO_SIMULATED_DEVICES, and checks the output and exit code of -attached and -match.
 * xUnit builds a new instance for each test, so the constructor points the variable at the default
 * device file. A test may point it at another data file, and Dispose clears it again.
 */
using System;
using System.IO;
using Xunit;

namespace CydaZo.Tests
{
    public class AttachedDeviceTests : IDisposable
    {
        private const string DevicesVariable = "CYDAZO_SIMULATED_DEVICES";

        public AttachedDeviceTests()
        {
            UseDevices(Path.Combine(AppContext.BaseDirectory, "simulated-devices.json"));
        }

        public void Dispose() => Environment.SetEnvironmentVariable(DevicesVariable, null);

        private static void UseDevices(string file) => Environment.SetEnvironmentVariable(DevicesVariable, file);

        [Fact]
        public void AttachedListsEveryKindOfDevice()
        {
            var run = CydaZoRun.Start("-attached");

            Assert.Equal(0, run.ExitCode);
            // Rows are matched with \s+ between their columns, so the amount of padding does not
            // matter.
            Assert.Matches(@"Fenlario Office Headset\s+0B0E\s+1113\s+USB\\VID_0B0E&PID_1113\\SIMOH10001\s+1.16.0", run.Output);
            Assert.Matches(@"Fenlario Wireless Headset\s+0B0E\s+2467\s+USB\\VID_0B0E&PID_245D\\SIMDG30003\s+3.0.7", run.Output);
            Assert.Matches(@"Fenlario Desk Hub\s+0B0E\s+4040", run.Output);
            Assert.Matches(@"Fenlario PanaCast\s+2B93", run.Output);
            // A device in firmware update mode shows Unknown where the other rows show a version.
            Assert.Matches(@"Device in firmware update mode.\s+0B0E\s+2300\s+\S+\s+Unknown", run.Output);
        }

        [Fact]
        public void AttachedSaysSoWhenNothingIsAttached()
        {
            UseDevices(CydaZoRun.DataFile("no-devices.json"));

            Assert.Equal("No supported devices attached", CydaZoRun.Start("-attached").Output.Trim());
        }

        [Theory]
        [InlineData("-p", "1113", " - Fenlario Office Headset")]
        [InlineData("-esn", "simwh30004", " - Fenlario Wireless Headset")]
        [InlineData("-instanceid", @"USB\VID_0B0E&PID_093B\SIMCH20002", " - Fenlario Corded Headset")]
        [InlineData("-dfupid", "2300", " - Device in firmware update mode.")]
        [InlineData("-p", "7777", "No matching devices found")]
        public void MatchPrintsTheMatchingDevices(string option, string value, string expected)
        {
            var run = CydaZoRun.Start("-match", option, value);

            // This holds for the no-match row too: 7777 gives exit code 0 with a message, not an
            // error.
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(expected, run.Output.TrimEnd());
        }

        [Fact]
        public void MatchReportsConflictingIdentifiers()
        {
            var run = CydaZoRun.Start("-match", "-p", "1113", "-esn", "SIMCH20002");

            // 1113 and SIMCH20002 are different devices in the default file (see the -instanceid
            // row), so the two options conflict and the run ends with exit code 35.
            Assert.Equal(35, run.ExitCode);
            Assert.Equal("Error: The provided device identification parameters are in conflict with each other.", run.Output.TrimEnd());
        }

        [Fact]
        public void EntriesSharingASerialNumberFormOneDevice()
        {
            UseDevices(CydaZoRun.DataFile("shared-serial.json"));

            var attached = CydaZoRun.Start("-attached");
            var matched = CydaZoRun.Start("-match", "-esn", "SIMWH30004");

            Assert.Matches(@"Fenlario Wireless Headset\s+0B0E\s+2467\s+USB\\VID_0B0E&PID_2467\\SIMWH30004", attached.Output);
            Assert.Matches(@"Fenlario Wireless Headset\s+0B0E\s+2467\s+USB\\VID_0B0E&PID_245D\\SIMDG30003", attached.Output);
            // Both entries that share the serial number stay listed by -attached, but -match
            // prints the device only once.
            Assert.Equal(" - Fenlario Wireless Headset", matched.Output.TrimEnd());
        }
    }
}
