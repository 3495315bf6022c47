/*
 * Named hexadecimal product ID values for two devices.
 */
namespace CydaZo.Devices
{
    public static class ProductIdConstants
    {
        public const int CphAdvance = 0x1061;
        public const int CphAdvanceMs = 0x1062;
    }
}
