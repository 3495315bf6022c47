namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// A GN protocol command together with one of its subcommands. Each subcommand enum converts to
    /// it with the command it belongs to.
    /// </summary>
    public sealed class Subcommand
    {
        public const byte IdentCommand = 0x02;
        public const byte DfuCommand = 0x07;
        public const byte StatusCommand = 0x0D;

        public Subcommand(byte command, byte id)
        {
            Command = command;
            Id = id;
        }

        public byte Command { get; }

        public byte Id { get; }

        public static implicit operator Subcommand(IDENTSubcommand subcommand) => new Subcommand(IdentCommand, (byte)subcommand);

        public static implicit operator Subcommand(DFUSubcommand subcommand) => new Subcommand(DfuCommand, (byte)subcommand);

        public static implicit operator Subcommand(STATUSSubcommand subcommand) => new Subcommand(StatusCommand, (byte)subcommand);
    }
}
