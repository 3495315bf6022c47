/*
 * Builds Sitel packages whose FirmwareFile elements come from the File helper and updates the
 * simulated devices in sitel.json: a plain update, a bootloader update before the firmware, and
 * the choice of language and tune packs by region. Some tests run the same command twice, because
 * the first run changes which packs the device holds.
 */
using System;
using Xunit;

namespace CydaZo.Tests
{
    public class SitelUpdateTests : IDisposable
    {
        private readonly UpdateFolder folder = new UpdateFolder("sitel.json");

        public void Dispose() => folder.Dispose();

        /// <summary>
        /// Each file gets sitelHidFwuTargetId 0, targetGnpAddress 1 and the given updateOrder. The
        /// text in "more" is inserted before "/&gt;", so callers end it with a space.
        /// </summary>
        private static string File(string name, string content, string version, int order, string more = "") =>
            $"<FirmwareFile filename=\"{name}\" contentId=\"{content}\" version=\"{version}\" sitelHidFwuTargetId=\"0\" targetGnpAddress=\"1\" updateOrder=\"{order}\" {more}/>";

        [Fact]
        public void UpdateGivesTheDeviceThePackagesVersion()
        {
            string package = folder.Package("<MainVersion>1.17.0</MainVersion><TargetUsbProductId>0x1114</TargetUsbProductId>" + File("app.img", "Firmware", "1.17.0", 1),
                ("app.img", UpdateFolder.Image("1.17.0", "1114")));

            // The device is found by 1113, while the package targets 1114.
            var run = CydaZoRun.Start("-f", package, "-p", "1113");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("50%  updating..", run.Output);
            Assert.EndsWith("100%  complete", run.Output.TrimEnd());
            Assert.Matches(@"SIMOH10001\s+1.17.0", CydaZoRun.Start("-attached").Output);
        }

        [Fact]
        public void DeviceBelowTheThresholdGetsTheBootloaderFirst()
        {
            // The package sets a bootloader threshold of 2.0.0 with loader id 02FC, and lists six
            // files in update order 1 to 6, with base.img used twice. Each .hex image names one id
            // and has a second line naming the other one (02FC and 2310).
            string package = folder.Package("<MainVersion>2.0.0</MainVersion><TargetUsbProductId>0x2310</TargetUsbProductId>"
                + "<BootloaderUpdateThresholdVersion>2.0.0</BootloaderUpdateThresholdVersion><BootloaderLoaderPid>0x02FC</BootloaderLoaderPid>"
                + File("base.img", "Firmware", "2.0.0", 1) + File("base.img", "XmagFirmware", "2.0.0", 2, "targetId=\"HandsetLeft\" ")
                + File("esuite.bin", "EsuiteUpdateFile", "1.0.0", 3) + File("bootloader.bin", "BootloaderBinaryFile", "1.0.0", 4)
                + File("loader.hex", "BootloaderLoaderHexFile", "1.0.0", 5) + File("bootloader.hex", "BootloaderHexFile", "1.0.0", 6),
                ("base.img", UpdateFolder.Image("2.0.0", "2310")), ("esuite.bin", "esuite"), ("bootloader.bin", "bootloader"),
                ("loader.hex", UpdateFolder.Image("1.0.0", "2310") + "0B0E:02FC\n"), ("bootloader.hex", UpdateFolder.Image("1.0.0", "02FC") + "0B0E:2310\n"));

            var run = CydaZoRun.Start("-f", package, "-esn", "SIMDB80009");

            Assert.Equal(0, run.ExitCode);
            // The 66% progress line is expected in this run, which includes the bootloader step.
            Assert.Contains("66%  updating..", run.Output);
            Assert.Matches(@"SIMDB80009\s+2.0.0", CydaZoRun.Start("-attached").Output);
        }

        /// <summary>
        /// The package has the device's version, language packs 1.0.0 for regions 1 and 7 (region 1's
        /// is for another product) and a tune pack 1.0.0 for region 1; the device has packs 1.0.0 of
        /// region 2. When given, the same command is run again and ends with exitCodeAgain.
        /// </summary>
        [Theory]
        [InlineData("", 22)]
        [InlineData("-region 3", 13)]
        [InlineData("-tuneregion 2", 13)]
        [InlineData("-region 7 -tuneregion 1", 0, 22)]
        [InlineData("-alltargets -region 7 -tuneregion 1", 0)]
        [InlineData("-alltargets -region 1", 18)]
        public void RegionsPickThePacksAndAllTargetsWritesUpToDateOnes(string options, int exitCode, int? exitCodeAgain = null)
        {
            // Region 1's language pack image names product 9999, so any run that selects it fails
            // the image check; that is why "-alltargets -region 1" gives 18.
            string package = folder.Package("<MainVersion>1.16.0</MainVersion><TargetUsbProductId>0x1114</TargetUsbProductId>"
                + File("lang1.img", "LanguagePack", "1.0.0", 1, "regionId=\"1\" ") + File("lang7.img", "LanguagePack", "1.0.0", 1, "regionId=\"7\" ")
                + File("tune1.img", "TunePack", "1.0.0", 2, "regionId=\"1\" ") + File("app.img", "Firmware", "1.16.0", 3),
                ("lang1.img", UpdateFolder.Image("1.0.0", "9999") + "LanguagePack 1\n"), ("lang7.img", UpdateFolder.Image("1.0.0", "1114") + "LanguagePack 7\n"),
                ("tune1.img", UpdateFolder.Image("1.0.0", "1114") + "TunePack 1\n"), ("app.img", UpdateFolder.Image("1.16.0", "1114")));
            // RemoveEmptyEntries means an empty options string adds no arguments, instead of
            // adding one empty argument.
            string[] args = ["-f", package, "-p", "1113", .. options.Split(' ', StringSplitOptions.RemoveEmptyEntries)];

            Assert.Equal(exitCode, CydaZoRun.Start(args).ExitCode);
            // For "-region 7 -tuneregion 1" the second run gives 22, because the first run already
            // installed those packs.
            if (exitCodeAgain.HasValue)
            {
                Assert.Equal(exitCodeAgain, CydaZoRun.Start(args).ExitCode);
            }
        }
    }
}
