/*
 * Raised with a fixed message when the installed firmware is already current.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class FirmwareAlreadyUpToDateException : Exception
    {
        public FirmwareAlreadyUpToDateException() : base("Firmware is already up-to-date")
        {
        }
    }
}
