/*
 * Raised with a fixed message when battery charge is too low for an OTA update.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class BatteryTooLowForOtaUpdateException : Exception
    {
        public BatteryTooLowForOtaUpdateException()
            : base("Battery level too low for OTA update")
        {

        }
    }
}
