/*
 * Runs the catalogue commands through CydaZoRun (-listdevices, -addupdateinfo, -clearupdateinfo)
 * and checks their exit codes and printed text. Added update info is stored in the user data
 * folder, which CydaZoRun sets once for the whole test run, so it outlives a single run. The tests
 * that add info therefore clear it first, and they rely on their runs happening in the order
 * written.
 */
using System.IO;
using Xunit;

namespace CydaZo.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void ListDevicesPrintsTheShippedCatalogue()
        {
            var run = CydaZoRun.Start("-listdevices");

            Assert.Equal(0, run.ExitCode);
            // The \s+ between the name and the following columns accepts any amount of padding, so
            // the test doesn't depend on column widths.
            Assert.Matches(@"Fenlario USB Dongle\s+245D\s+9309\s+1", run.Output);
        }

        [Theory]
        [InlineData("missing.xml", 20)]
        [InlineData("wrong-root.xml", 21)]
        [InlineData("bad-id.xml", 21)]
        public void ListDevicesReportsAnUnusableCatalogue(string file, int exitCode)
        {
            // -x points the listing at another catalogue. A missing file must give 20, and each of
            // the two files that exist but can't be used must give 21.
            var run = CydaZoRun.Start("-listdevices", "-x", CydaZoRun.DataFile(file));

            Assert.Equal(exitCode, run.ExitCode);
        }

        [Fact]
        public void AddedInfoIsMergedOverTheCatalogueUntilCleared()
        {
            // Removes any info left by an earlier test in the same run; without this, the listings
            // below and the count in the final clear would depend on test order.
            CydaZoRun.Start("-clearupdateinfo");

            // The four runs must happen in this order: add, list, clear, list again, because each
            // one reads what the one before it left in the user data folder.
            var added = CydaZoRun.Start("-addupdateinfo", CydaZoRun.DataFile("extra-devices.xml"));
            var listed = CydaZoRun.Start("-listdevices");
            var cleared = CydaZoRun.Start("-clearupdateinfo");
            var listedAfter = CydaZoRun.Start("-listdevices");

            Assert.Equal(0, added.ExitCode);
            Assert.Contains("Added device firmware update info for 2 devices:", added.Output);
            Assert.Contains(" - Fenlario New Speaker", added.Output);
            Assert.Contains("Fenlario New Speaker", listed.Output);
            // While the added info is stored, the listing shows Fenlario Test Headset and no
            // Fenlario Wireless Headset, so the added entries take precedence over the
            // catalogue's.
            Assert.Matches(@"Fenlario Test Headset\s+2467\s+9319\s+10", listed.Output);
            Assert.DoesNotContain("Fenlario Wireless Headset", listed.Output);
            // The comparison is exact, so the clear command may print nothing besides this line.
            // The count of 1 shows that adding one file stored exactly one file, although it
            // described 2 devices.
            Assert.Equal("Removed 1 device firmware update info files.", cleared.Output);
            Assert.Contains("Fenlario Wireless Headset", listedAfter.Output);
            Assert.DoesNotContain("Fenlario New Speaker", listedAfter.Output);
        }

        [Fact]
        public void AddingAnUnparsableFileStoresNothing()
        {
            CydaZoRun.Start("-clearupdateinfo");

            var run = CydaZoRun.Start("-addupdateinfo", CydaZoRun.DataFile("wrong-root.xml"));
            var cleared = CydaZoRun.Start("-clearupdateinfo");

            Assert.Equal(21, run.ExitCode);
            Assert.Contains("Could not parse the specified device firmware update info file:", run.Output);
            // A count of 0 here shows that the failed add left no file behind in the user data
            // folder.
            Assert.Equal("Removed 0 device firmware update info files.", cleared.Output);
        }
    }
}
