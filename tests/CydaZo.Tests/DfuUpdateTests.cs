/*
 * Each test builds zip packages in a fresh UpdateFolder, whose devices.json copy of
 * usb-devices.json is named by the simulated-devices variable. The test runs the program with -f
 * and the package plus its own arguments, then reads the simulated devices' state with -attached.
 * xUnit makes a new class instance for each test case, so every case gets its own folder and an
 * unchanged device file; Dispose removes both after the case. A package's manifest names the
 * update-mode product id in TargetUsbProductId, and its image names a product id too. Making these
 * two differ, or changing one manifest element, is how most refusal cases are built.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace CydaZo.Tests
{
    /// <summary>
    /// Updates through the DFU engine (Dranebex, Conexant, CphAdvance) and FwuManager's rules.
    /// </summary>
    public sealed class DfuUpdateTests : System.IDisposable
    {
        /// <summary>
        /// On ARM the Dranebex case expects exit code 37, and the dongle keeps its 1.4.2 firmware.
        /// </summary>
        private static readonly bool IsArm = RuntimeInformation.OSArchitecture is Architecture.Arm or Architecture.Arm64;

        private readonly UpdateFolder folder = new UpdateFolder("usb-devices.json");

        public void Dispose() => folder.Dispose();

        /// <summary>
        /// With only a version and an id, for example ("2.9.0", "093C"), the image content is
        /// "2.9.0\n0B0E:093C\n". Passing imageProductId makes the image name a different device
        /// from the manifest.
        /// </summary>
        private string Package(string version, string dfuProductId, string manifest = "", string imageProductId = null) =>
            folder.Package($"<MainVersion>{version}</MainVersion><TargetUsbProductId>0x{dfuProductId}</TargetUsbProductId>{manifest}<FirmwareFile filename=\"app.img\" contentId=\"Firmware\" />",
                ("app.img", UpdateFolder.Image(version, imageProductId ?? dfuProductId)));

        /// <summary>
        /// The argument string is split on single spaces, so no argument given this way may contain
        /// a space.
        /// </summary>
        private static CydaZoRun Start(string package, string arguments) => CydaZoRun.Start(new[] { "-f", package }.Concat(arguments.Split(' ')).ToArray());

        /// <summary>
        /// The device is picked by serial number in one case and by instance id in the other. After
        /// the update it must be listed under its normal id (093B or 1061), not under the
        /// update-mode id the package targets.
        /// </summary>
        [Theory]
        [InlineData("093C", "-esn SIMCH00002", @"PID_093B\\SIMCH00002\s+2.9.0")]
        [InlineData("1060", @"-instanceid USB\VID_0B0E&PID_1061\SIMCV00003", @"PID_1061\\SIMCV00003\s+2.9.0")]
        public void UpdateBringsTheDeviceBackWithThePackagesVersion(string dfuProductId, string arguments, string attached)
        {
            var run = Start(Package("2.9.0", dfuProductId), arguments);

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("50%  updating..", run.Output);
            // TrimEnd drops the final line break, so the last printed progress line must be the
            // completion line.
            Assert.EndsWith("100%  complete", run.Output.TrimEnd());
            Assert.Matches(attached, CydaZoRun.Start("-attached").Output);
        }

        /// <summary>
        /// The serial number grows by "010500" for version 1.5.0, and the exit code is 25 even
        /// though the update was written. With -nosnupdate the serial number stays the same and the
        /// code is 0.
        /// </summary>
        [Theory]
        [InlineData("-p 245D", 25, "SIMDG00001010500")]
        [InlineData("-p 245D -nosnupdate", 0, "SIMDG00001")]
        public void DranebexUpdateAppendsTheVersionToTheSerialNumber(string arguments, int exitCode, string serialNumber)
        {
            var run = Start(Package("1.5.0", "0976"), arguments);

            Assert.Equal(IsArm ? 37 : exitCode, run.ExitCode);
            Assert.Matches(IsArm ? @"SIMDG00001\s+1.4.2" : serialNumber + @"\s+1.5.0", CydaZoRun.Start("-attached").Output);
        }

        /// <summary>
        /// Each case changes one thing from a working update: the same or an older version, a
        /// package for another product (6), an image for another product (18), two
        /// MinFwuAppVersionWindows values (24 and 31), an unknown product id (8), an unknown serial
        /// number (40), or an invalid -protocol (43).
        /// </summary>
        [Theory]
        [InlineData("2.3.1", "093C", "", null, "-esn SIMCH00002", 22)]
        [InlineData("2.1.0", "1060", "", null, "-p 1061", 23)]
        [InlineData("2.9.0", "0976", "", null, "-esn SIMCH00002", 6)]
        [InlineData("2.9.0", "093C", "", "0976", "-esn SIMCH00002", 18)]
        [InlineData("2.9.0", "093C", "<MinFwuAppVersionWindows>3.0.0.0</MinFwuAppVersionWindows>", null, "-esn SIMCH00002", 24)]
        [InlineData("2.9.0", "093C", "<MinFwuAppVersionWindows>999.999.999.999</MinFwuAppVersionWindows>", null, "-esn SIMCH00002", 31)]
        [InlineData("2.9.0", "093C", "", null, "-p 7777", 8)]
        [InlineData("2.9.0", "093C", "", null, "-esn SIMCH00004", 40)]
        [InlineData("2.9.0", "093C", "", null, "-esn SIMCH00002 -protocol Bogus", 43)]
        [InlineData("2.9.0", "093C", "", null, "-esn SIMCH00002 -protocol 99", 43)]
        public void RefusedUpdateLeavesTheDevice(string version, string dfuProductId, string manifest, string imageProductId, string arguments, int exitCode)
        {
            var run = Start(Package(version, dfuProductId, manifest, imageProductId), arguments);

            Assert.Equal(exitCode, run.ExitCode);
            // This holds trivially for the 2.3.1 and 2.1.0 cases. For the others it checks that
            // the device did not end up on 2.9.0.
            Assert.DoesNotMatch(@"SIMCH00002\s+2\.9\.0", CydaZoRun.Start("-attached").Output);
        }

        [Theory]
        [InlineData("<BuildVector><MainVersion>", 15)]
        [InlineData(null, 4)]
        public void UnreadablePackageIsRefused(string manifest, int exitCode)
        {
            string package = Path.Combine(folder.Folder, "broken.zip");
            // With a manifest given, a valid package is moved to broken.zip and its
            // BuildVector.xml replaced by unfinished XML (code 15). Without one, broken.zip never
            // exists (code 4).
            if (manifest != null)
            {
                File.Move(folder.Package(""), package);
                // The writer is declared after the archive, so it is disposed first and the
                // entry's text is flushed before the archive is written out at the end of the
                // block.
                using var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Update);
                zip.GetEntry("BuildVector.xml").Delete();
                using var writer = new StreamWriter(zip.CreateEntry("BuildVector.xml").Open());
                writer.Write(manifest);
            }

            Assert.Equal(exitCode, Start(package, "-esn SIMCH00002").ExitCode);
        }

        /// <summary>
        /// The device starts at 2.5.0. With -d, 2.1.0 is accepted, but 1.5.0 is refused with 23
        /// unless a constraints file given by -c allows 1.0.0 to 1.9.0 for product 1061.
        /// </summary>
        [Theory]
        [InlineData("2.1.0", null, 0, "2.1.0")]
        [InlineData("1.5.0", null, 23, "2.5.0")]
        [InlineData("1.5.0", "<device usbProductId=\"1061\"><constraint hw_id=\"0\" cfg_id=\"0\"><minFwVersion>1.0.0</minFwVersion><maxFwVersion>1.9.0</maxFwVersion></constraint></device>", 0, "1.5.0")]
        public void DowngradeWithOptionFollowsTheConstraintsFile(string version, string constraints, int exitCode, string versionAfter)
        {
            string arguments = "-p 1061 -d";
            if (constraints != null)
            {
                string file = Path.Combine(folder.Folder, "constraints.xml");
                File.WriteAllText(file, "<FirmwareVersionConstraints>" + constraints + "</FirmwareVersionConstraints>");
                arguments += " -c " + file;
            }

            Assert.Equal(exitCode, Start(Package(version, "1060"), arguments).ExitCode);
            Assert.Matches(@"SIMCV00003\s+" + versionAfter, CydaZoRun.Start("-attached").Output);
        }

        [Theory]
        [InlineData("0407", 0)]
        [InlineData("041D", 14)]
        public void LanguagePicksThePackagesImage(string language, int exitCode)
        {
            // The two Firmware files differ by languageId. Only the 0x0407 image names the
            // device's update-mode id 093C, so -lang 0407 succeeds, while 041D matches no file and
            // gives 14.
            string package = folder.Package("<MainVersion>2.9.0</MainVersion><TargetUsbProductId>0x093C</TargetUsbProductId>" +
                "<FirmwareFile filename=\"en.img\" contentId=\"Firmware\" languageId=\"0x0409\" /><FirmwareFile filename=\"de.img\" contentId=\"Firmware\" languageId=\"0x0407\" />",
                ("en.img", UpdateFolder.Image("2.9.0", "0976")), ("de.img", UpdateFolder.Image("2.9.0", "093C")));

            Assert.Equal(exitCode, Start(package, "-esn SIMCH00002 -lang " + language).ExitCode);
        }

        [Fact]
        public void AllTargetsUpdatesTheSameVersionAndLogWritesTheLog()
        {
            // Without -alltargets, version 2.3.1 is refused with 22. Here it is written again, and
            // the log goes to loglocation/logname.
            var run = Start(Package("2.3.1", "093C"), $"-esn SIMCH00002 -alltargets -l -loglocation {folder.Folder} -logname run.txt");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Selected Updater: ConexantFirmwareUpdater", File.ReadAllText(Path.Combine(folder.Folder, "run.txt")));
        }

        [Fact]
        public void UpdateWhileAnotherRunsIsRefusedAndTheLockIsLeftFree()
        {
            string package = Package("2.9.0", "093C");
            string lockFile = Path.Combine(Path.GetTempPath(), "CydaZo.lock");
            // Opening CydaZo.lock in the temp folder with FileShare.None stands in for a running
            // update, and the program must return 1 while the handle is held.
            using (new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
            {
                var run = Start(package, "-esn SIMCH00002");

                Assert.Equal(1, run.ExitCode);
                Assert.Contains("A firmware update is already in progress.", run.Output);
            }

            Assert.Equal(0, Start(package, "-esn SIMCH00002").ExitCode);
            // The exclusive open succeeds only if the successful run closed its own handle on the
            // lock file; otherwise it throws and the test fails.
            new FileStream(lockFile, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }
    }
}
