/*
 * Numeric IDs of GN protocol commands, held as integer constants.
 */
namespace CydaZo.Gnp
{
    public static class CommandId
    {
        public const int Ident = 2;
        public const int Dfu = 7;
    }
}
