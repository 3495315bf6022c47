/*
 * Trace listener that writes log lines to a file, with each line prefixed by the current UTC time.
 */
using System;
using System.Diagnostics;

namespace CydaZo.Helpers
{
    internal class DateTimeTextWriterTraceListener : TextWriterTraceListener
    {
        public DateTimeTextWriterTraceListener(string fileName, string name) : base(fileName, name)
        {
        }

        /// <summary>
        /// Only WriteLine(string) is overridden, so text sent through Write has no timestamp; the
        /// stamp runs to milliseconds, followed by a colon and four spaces.
        /// </summary>
        public override void WriteLine(string message)
        {
            base.WriteLine(string.Format("{0:yyyy'-'MM'-'dd' 'HH':'mm':'ss'.'fff' UTC'}:    {1}", DateTime.UtcNow, message));
        }
    }
}
