/*
 * Exception that carries a caller-supplied message when creating a firmware updater fails.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class CreateFirmwareUpdaterException : Exception
    {
        public CreateFirmwareUpdaterException(string message)
            : base(message)
        {
        }
    }
}
