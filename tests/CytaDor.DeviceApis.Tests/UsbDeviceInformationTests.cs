/*
 * Checks FirmwareVersion ordering and parsing, equality and grouping of SerialNumber, and
 * ProductId equality and hashing.
 */
using System;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Xunit;

namespace CytaDor.DeviceApis.Tests
{
    public class UsbDeviceInformationTests
    {
        [Fact]
        public void LowerVersionIsADowngrade()
        {
            // Parts compare left to right: 15 < 16 decides, although the third part 2 is greater
            // than 0.
            Assert.True(FirmwareVersion.Parse("1.15.2").IsDowngradeFrom(FirmwareVersion.Parse("1.16.0")));
            Assert.False(FirmwareVersion.Parse("1.16.0").IsDowngradeFrom(FirmwareVersion.Parse("1.15.2")));
        }

        [Fact]
        public void MissingVersionPartsCountAsZero()
        {
            // "1.2" counts as 1.2.0, so it is equal and not lower.
            Assert.False(FirmwareVersion.Parse("1.2").IsDowngradeFrom(FirmwareVersion.Parse("1.2.0")));
        }

        [Fact]
        public void UnknownVersionIsNeverADowngrade()
        {
            // Even a version as low as 0.1 is not a downgrade when compared with Unknown.
            Assert.False(FirmwareVersion.Parse("0.1").IsDowngradeFrom(FirmwareVersion.Unknown));
        }

        [Fact]
        public void TextThatIsNoVersionDoesNotParse()
        {
            Assert.Throws<FormatException>(() => FirmwareVersion.Parse("abc"));
        }

        [Fact]
        public void EqualSerialNumbersFormOneGroup()
        {
            var groups = new[] { "SN1", "SN2", "SN1" }.Select(SerialNumber.Parse).GroupBy(sn => sn);

            // GroupBy relies on equal values and equal hash codes; groups come in first-seen
            // order, SN1 with 2 and SN2 with 1.
            Assert.Equal(new[] { 2, 1 }, groups.Select(g => g.Count()));
        }

        [Fact]
        public void EmptySerialNumberIsInvalid()
        {
            // Whitespace parses to Invalid rather than throwing.
            Assert.True(SerialNumber.Parse(" ") == SerialNumber.Invalid);
        }

        [Fact]
        public void EqualProductIdsAreEqual()
        {
            // A new instance equals the named constant by value, and separate equal instances hash
            // alike.
            Assert.True(new ProductId(0x2301) == ProductId.MotionOffice);
            Assert.Equal(new ProductId(0x245D).GetHashCode(), new ProductId(0x245D).GetHashCode());
        }
    }
}
