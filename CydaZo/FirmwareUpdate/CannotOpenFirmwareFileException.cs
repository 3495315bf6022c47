/*
 * Exception that carries a caller-supplied message when a firmware file cannot be opened.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class CannotOpenFirmwareFileException : Exception
    {
        public CannotOpenFirmwareFileException(string message)
            : base(message)
        {
        }
    }
}
