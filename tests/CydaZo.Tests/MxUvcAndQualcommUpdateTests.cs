/*
 * Updates two kinds of simulated device from video-bar-and-speakerphone.json: one found by 3011
 * that is updated through 3012, and one found by 2480 that is updated through 2481. Packages are
 * built by the local Package helper, which makes the manifest and the image name the same version.
 * Each test checks the exit code, the progress lines and the version that -attached lists.
 */
using System;
using Xunit;

namespace CydaZo.Tests
{
    /// <summary>
    /// Updates of the Video Bar (MxUvc, protocol 11) and of the Speakerphone (Qualcomm, protocol
    /// 10, through its mass-storage drive; about 25 s by the updater's own waits).
    /// </summary>
    public class MxUvcAndQualcommUpdateTests : IDisposable
    {
        private readonly UpdateFolder folder = new UpdateFolder("video-bar-and-speakerphone.json");

        public void Dispose() => folder.Dispose();

        [Theory]
        [InlineData("3011", "3012", "50%  updating..", @"SIMVB00001\s+2.0.0")]
        [InlineData("2480", "2481", "20%  updating..", @"SIMSP00002\s+2.0.0")]
        public void UpdateGivesTheDeviceThePackagesVersion(string productId, string dfuProductId, string progress, string attached)
        {
            var run = CydaZoRun.Start("-f", Package(dfuProductId, dfuProductId), "-p", productId);

            // The output is normalised to "\n" and split into lines so that the first and last
            // progress lines can be compared exactly on any platform.
            string[] lines = run.Output.Trim().ReplaceLineEndings("\n").Split('\n');
            Assert.Equal(0, run.ExitCode);
            Assert.Equal("0%  starting..", lines[0]);
            Assert.Contains(progress, lines);
            Assert.Equal("100%  complete", lines[^1]);
            Assert.Matches(attached, CydaZoRun.Start("-attached").Output);
        }

        /// <summary>
        /// The Video Bar is given an image for 2481 (18), and the Speakerphone a package targeting
        /// 3012 (6).
        /// </summary>
        [Theory]
        [InlineData("3011", "3012", "2481", 18)]
        [InlineData("2480", "3012", "3012", 6)]
        public void UpdateWithAnotherProductsFirmwareLeavesTheVersion(string productId, string packageProductId, string imageProductId, int exitCode)
        {
            var run = CydaZoRun.Start("-f", Package(packageProductId, imageProductId), "-p", productId);

            Assert.Equal(exitCode, run.ExitCode);
            // This only proves anything because no device in the data file starts at 2.0.0.
            Assert.DoesNotContain("2.0.0", CydaZoRun.Start("-attached").Output);
        }

        private string Package(string targetProductId, string imageProductId)
        {
            return folder.Package($"<MainVersion>2.0.0</MainVersion><TargetUsbProductId>0x{targetProductId}</TargetUsbProductId>"
                + "<FirmwareFile filename=\"app.img\" contentId=\"Firmware\" version=\"2.0.0\" />", ("app.img", UpdateFolder.Image("2.0.0", imageProductId)));
        }
    }
}
