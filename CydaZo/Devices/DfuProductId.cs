/*
 * Gathers two fixed integer product ids under names for shared use.
 */
namespace CydaZo.Devices
{
    public static class DfuProductId
    {
        public const int Link950 = 0x4041;
        public const int CphAdvanceBaseBc = 0x1060;
    }
}
