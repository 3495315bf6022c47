/*
 * Runs Parser against UpdateSettings and LogOnlySettings. Parse must fill switches, parameters and
 * group members from the argument array and leave properties that no argument names at their
 * initial values. It must throw MissingArgumentException or InvalidArgumentException whose message
 * names the offending option or argument. IsRequested and GetHelp are checked against the same
 * settings type.
 */
using System;
using Xunit;

namespace CytaDor.CommandLineParser.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh Parser.
        /// </summary>
        private readonly Parser parser = new Parser();

        [Fact]
        public void Parse_FillsOptionsAndGroupsAndKeepsDefaults()
        {
            // Names match regardless of case, and "-PID" and "-p" both add to the same list, each
            // value read as hex: "0x245D" gives 0x245D and "0976" gives 0x0976. "-7" follows
            // -tunelang, so it is taken as that parameter's value and not as an option.
            var settings = (UpdateSettings)parser.Parse(typeof(UpdateSettings), new[] { "-U", "-PID", "0x245D", "-p", "0976", "-tunelang", "-7" });

            Assert.True(settings.Update);
            Assert.Equal(new[] { 0x245D, 0x0976 }, settings.Device.ProductIds);
            Assert.Equal(-7, settings.TuneLanguage);
            // File is not given, so its initializer value stays; NotAnOption carries no attribute
            // and is never set.
            Assert.Equal("default.bin", settings.File);
            Assert.Null(settings.NotAnOption);
        }

        [Fact]
        public void Parse_RepeatedParameter_LastWins()
        {
            // "-esn 1" satisfies the device set, so the only thing tested is that the second
            // "-file" overwrites "a".
            var settings = (UpdateSettings)parser.Parse(typeof(UpdateSettings), new[] { "-u", "-esn", "1", "-file", "a", "-file", "b" });

            Assert.Equal("b", settings.File);
        }

        [Fact]
        public void Parse_CreatesGroupWhenNoneOfItsOptionsIsGiven()
        {
            // No option of the Log group appears, yet the group object must still exist, with its
            // switch left false.
            var settings = (LogOnlySettings)parser.Parse(typeof(LogOnlySettings), new[] { "-addinfo", "x.xml" });

            Assert.NotNull(settings.Log);
            Assert.False(settings.Log.CreateLogFile);
        }

        [Fact]
        public void Parse_NoOptionOfRequiredSet_ThrowsMissingNamingSet()
        {
            // Only -u is given, so no member of the required device set appears, and the message
            // names that set.
            var exception = Assert.Throws<MissingArgumentException>(() => parser.Parse(typeof(UpdateSettings), new[] { "-u" }));

            Assert.Contains("Device Identifier", exception.Message);
        }

        [Fact]
        public void Parse_RequiredAbsent_ThrowsMissing()
        {
            // "-p 1" satisfies the device set, but the required -update is absent, and the message
            // uses its long name.
            var exception = Assert.Throws<MissingArgumentException>(() => parser.Parse(typeof(UpdateSettings), new[] { "-p", "1" }));

            Assert.Contains("-update", exception.Message);
        }

        [Theory]
        [InlineData("-u", "-file")]
        [InlineData("-file", "-u")]
        [InlineData("-file", "")]
        public void Parse_ParameterWithoutValue_ThrowsMissing(string first, string second)
        {
            // The three cases put -file last, before another option and before an empty string,
            // and each one counts as -file with no value.
            var exception = Assert.Throws<MissingArgumentException>(() => parser.Parse(typeof(UpdateSettings), new[] { "-p", "1", first, second }));

            Assert.Contains("-file", exception.Message);
        }

        [Theory]
        [InlineData("-unknown")]
        [InlineData("stray")]
        public void Parse_UnknownOrStrayArgument_ThrowsInvalid(string argument)
        {
            // An unknown option name and a bare value that follows no parameter are both invalid,
            // and the message echoes the argument.
            var exception = Assert.Throws<InvalidArgumentException>(() => parser.Parse(typeof(UpdateSettings), new[] { "-u", "-p", "1", argument }));

            Assert.Contains(argument, exception.Message);
        }

        [Fact]
        public void Parse_ValueThatDoesNotParse_ThrowsInvalid()
        {
            // "xyz" is not hex, and the message must carry both the option as typed and the
            // rejected value.
            var exception = Assert.Throws<InvalidArgumentException>(() => parser.Parse(typeof(UpdateSettings), new[] { "-u", "-esn", "1", "-p", "xyz" }));

            Assert.Contains("-p", exception.Message);
            Assert.Contains("xyz", exception.Message);
        }

        [Fact]
        public void IsRequested_TrueOnlyWhenTopLevelRequiredOptionsAppear()
        {
            // "-UPDATE" counts anywhere in the array and in any case; "update" without a dash is
            // only a value and does not count.
            Assert.True(parser.IsRequested(typeof(UpdateSettings), new[] { "-file", "x", "-UPDATE" }));
            Assert.False(parser.IsRequested(typeof(UpdateSettings), new[] { "-file", "update" }));
        }

        [Fact]
        public void GetHelp_ListsVisibleOptionsUnderGroupHeadings()
        {
            string help = parser.GetHelp(typeof(UpdateSettings));
            string[] lines = help.Split(Environment.NewLine);

            // A switch lists its long and short names with no value placeholder, and the name
            // column of parameters is padded before the description. Group members appear indented
            // under their heading, and hidden options such as -esn and properties with no
            // attribute are left out.
            Assert.Equal("-update, -u", lines[0]);
            Assert.Equal("-file <value>        Firmware file", lines[1]);
            Assert.Contains("Device", lines);
            Assert.Contains("  -p, -pid <value>   Product id (hex)", lines);
            Assert.DoesNotContain("-esn", help);
            Assert.DoesNotContain("NotAnOption", help);
        }
    }
}
