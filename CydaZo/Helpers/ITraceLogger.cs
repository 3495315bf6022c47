/*
 * Logging contract: debug text, exceptions with optional messages, a file target, and closing.
 */
using System;

namespace CydaZo.Helpers
{
    public interface ITraceLogger
    {
        void Debug(string message);
        void Exception(Exception ex);
        void Close();
        void Error(Exception ex, string message);
        void SetTarget(string logFilename);
    }
}
