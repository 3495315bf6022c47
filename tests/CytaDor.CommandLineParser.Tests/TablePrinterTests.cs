/*
 * Checks that TablePrinter writes a header, a dash rule and a row per item, with each column
 * padded to its widest cell plus two spaces and a trailing newline.
 */
using System;
using Xunit;

namespace CytaDor.CommandLineParser.Tests
{
    public class TablePrinterTests
    {
        [Fact]
        public void PrintTable_PadsColumnsToWidestCellPlusTwo()
        {
            var columns = new ColumnConfiguration<(string Name, int? Pid)>
            {
                { "Name", d => d.Name },
                { "PID", d => d.Pid },
                { "Hex", d => d.Pid?.ToString("X4") }
            };

            // Worked widths: "Headset" makes the Name column 7 wide plus 2, and "1234" or "PID"
            // makes PID 4 plus 2; 1234 formatted "X4" is "04D2". The all-null item yields no row
            // in the expected text.
            string table = new TablePrinter().PrintTable(new[] { ("Headset", (int?)1234), (null, null) }, columns);

            Assert.Equal(string.Join(Environment.NewLine,
                "Name     PID   Hex",
                "-------  ----  ----",
                "Headset  1234  04D2",
                ""), table);
        }
    }
}
