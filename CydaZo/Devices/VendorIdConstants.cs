/*
 * Named hexadecimal vendor ID values for two vendors.
 */
namespace CydaZo.Devices
{
    public static class VendorIdConstants
    {
        public const int GnObrolin = 0x0B0E;
        public const int TridentRecovery = 0x074D;
    }
}
