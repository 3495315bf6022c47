/*
 * Runs the program's general commands (help, version, bad arguments and the log options) and
 * checks their exit codes and output. None of these tests needs simulated devices.
 */
using System;
using System.IO;
using Xunit;

namespace CydaZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void HelpPrintsTheSyntaxAndEachCommandWithoutHiddenOptions()
        {
            var run = CydaZoRun.Start("-h");

            Assert.Equal(0, run.ExitCode);
            Assert.StartsWith("########## Syntax", run.Output);
            Assert.Contains("########## List Matching Devices", run.Output);
            Assert.Contains("-instanceid", run.Output);
            // Only the text from the "List Matching Devices" heading onward is searched, so the
            // hidden -dfupid option must not appear in that command's section.
            Assert.DoesNotContain("-dfupid ", run.Output.Substring(run.Output.IndexOf("########## List Matching Devices", StringComparison.Ordinal)));
        }

        [Fact]
        public void VersionPrintsTheFileVersion()
        {
            var run = CydaZoRun.Start("-version");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("2.0.0.0", run.Output.Trim());
        }

        /// <summary>
        /// An unknown option and a bad hex product id give 3, while a missing value, a required
        /// option left out, and no arguments at all give 2. Each case must print something.
        /// </summary>
        [Theory]
        [InlineData(3, "-listdevices", "-unknown")]
        [InlineData(3, "-p", "xyz", "-f", "a.zip")]
        [InlineData(2, "-listdevices", "-x")]
        [InlineData(2, "-match")]
        [InlineData(2)]
        public void BadArgumentsReturnTheirExitCode(int exitCode, params string[] args)
        {
            var run = CydaZoRun.Start(args);

            Assert.Equal(exitCode, run.ExitCode);
            Assert.NotEqual(string.Empty, run.Output);
        }

        [Fact]
        public void LogOptionsWriteTheNamedFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            // The log folder doesn't exist yet, so this also checks that -l creates it.
            var run = CydaZoRun.Start("-addupdateinfo", CydaZoRun.DataFile("wrong-root.xml"), "-l", "-loglocation", folder, "-logname", "run.log");

            Assert.Equal(21, run.ExitCode);
            Assert.Contains("Could not parse the specified device firmware update info file", File.ReadAllText(Path.Combine(folder, "run.log")));
        }

        [Fact]
        public void AnUncreatableLogFileReturns39()
        {
            // GetTempFileName creates a file, so a "logs" folder below that path cannot be
            // created, and the run must return 39.
            string file = Path.GetTempFileName();

            var run = CydaZoRun.Start("-addupdateinfo", "x.xml", "-l", "-loglocation", Path.Combine(file, "logs"));

            Assert.Equal(39, run.ExitCode);
        }
    }
}
