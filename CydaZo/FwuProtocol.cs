/*
 * Gives a name to one integer protocol value so that code can refer to it without a bare literal.
 */
namespace CydaZo
{
    public static class FwuProtocol
    {
        public const int DranebexStmHid = 6;
    }
}
