using System;
using System.Collections;
using System.Collections.Generic;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// The columns of a table: a header and how to get the cell of each row. Filled with a
    /// collection initializer.
    /// </summary>
    public class ColumnConfiguration<T> : IEnumerable<(string Header, Func<T, object> Cell)>
    {
        private readonly List<(string Header, Func<T, object> Cell)> columns = new List<(string Header, Func<T, object> Cell)>();

        public void Add(string header, Func<T, object> cell)
        {
            columns.Add((header, cell));
        }

        public IEnumerator<(string Header, Func<T, object> Cell)> GetEnumerator() => columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
