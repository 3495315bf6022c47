/*
 * Exception that carries a caller-supplied message when a firmware version is refused.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class DowngradeNotAllowedException : Exception
    {
        public DowngradeNotAllowedException(string message)
            : base(message)
        {
        }
    }
}
