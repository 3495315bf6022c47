using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Formats rows as a plain text table: a header row, a separator line and one line per row.
    /// </summary>
    public class TablePrinter
    {
        /// <summary>
        /// Columns are left-aligned and padded to their widest cell plus two spaces; trailing spaces
        /// are trimmed. A null cell prints empty.
        /// </summary>
        public string PrintTable<T>(IEnumerable<T> rows, ColumnConfiguration<T> columns)
        {
            var columnList = columns.ToList();
            var table = new List<string[]>
            {
                columnList.Select(c => c.Header ?? string.Empty).ToArray()
            };
            table.AddRange(rows.Select(row => columnList.Select(c => c.Cell(row)?.ToString() ?? string.Empty).ToArray()));

            int[] widths = Enumerable.Range(0, columnList.Count).Select(i => table.Max(line => line[i].Length)).ToArray();

            var lines = new List<string> { FormatLine(table[0], widths) };
            lines.Add(FormatLine(widths.Select(w => new string('-', w)).ToArray(), widths));
            lines.AddRange(table.Skip(1).Select(line => FormatLine(line, widths)));

            return string.Join(Environment.NewLine, lines);
        }

        private static string FormatLine(string[] cells, int[] widths)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < cells.Length; i++)
            {
                builder.Append(cells[i].PadRight(widths[i] + 2));
            }

            return builder.ToString().TrimEnd();
        }
    }
}
