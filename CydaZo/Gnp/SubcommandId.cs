/*
 * Numeric subcommand IDs, grouped by the command they belong to: Ident or Dfu.
 */
namespace CydaZo.Gnp
{
    public static class SubcommandId
    {
        public const int IdentGetVersion = 3;
        public const int IdentGetPid = 17;
        public const int IdentGetDfuPid = 19;

        public const int DfuFirmwareUpdateOverHid = 1;
    }
}
