/*
 * Raised when a firmware update cannot start, with either a default message or a caller-supplied
 * one.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class FailedToStartUpdateException : Exception
    {
        public FailedToStartUpdateException() : base("Failed to start firmware update")
        {
        }

        public FailedToStartUpdateException(string message) : base(message)
        {
        }
    }
}
