/*
 * Exception that carries a caller-supplied message when loading the DFU driver fails.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class DfuDriverLoadingException : Exception
    {
        public DfuDriverLoadingException(string message)
            : base(message)
        {
        }
    }
}
