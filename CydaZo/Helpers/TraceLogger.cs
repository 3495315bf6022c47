/*
 * Sends log output through System.Diagnostics.Trace. Output reaches a file only after SetTarget
 * has added a listener. Close flushes that output but leaves the listeners in place.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace CydaZo.Helpers
{
    public class TraceLogger : ITraceLogger
    {
        public void Debug(string message)
        {
            Trace.WriteLine(message);
        }

        public void Exception(Exception outerException)
        {
            Error(outerException, null);
        }

        public void Error(Exception outerException, string message)
        {
            var exceptions = new StringBuilder();

            // The message line is written only when it is non-empty. Exception() passes null, so
            // it writes just the per-exception blocks.
            if (!string.IsNullOrEmpty(message))
            {
                exceptions.AppendLine(message);
            }

            // Each exception that Flatten yields gets its type name, message, stack trace and a
            // dashed separator line.
            foreach (Exception ex in outerException.Flatten())
            {
                exceptions.Append(ex.GetType().Name);
                exceptions.Append(": ");
                exceptions.AppendLine(ex.Message);
                exceptions.AppendLine(ex.StackTrace);
                exceptions.AppendLine("------------------");
            }

            Trace.WriteLine(exceptions.ToString());
        }

        public void SetTarget(string logFilename)
        {
            // Each call adds one more listener, so calling it twice makes every line go to both
            // files.
            Trace.Listeners.Add(new DateTimeTextWriterTraceListener(logFilename, "myTraceListener"));
        }

        public void Close()
        {
            Trace.Flush();
        }
    }
}
