/*
 * Raised with a fixed message when the charging case battery is too low to finish an update.
 */
using System;

namespace CydaZo.FirmwareUpdate
{
    public class ChargingCaseBatteryLevelTooLowException : Exception
    {
        public ChargingCaseBatteryLevelTooLowException()
            : base("Charging Case battery level too low to complete update")
        {
        }
    }
}
