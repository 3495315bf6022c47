/*
 * Named GN protocol address values used as packet destinations.
 */
namespace CydaZo.Gnp
{
    public static class AddressConstants
    {
        public const int Invalid = 0xFF;
        public const int ChildDevice = 0x04;
        public const int Hub = 48;
    }
}
