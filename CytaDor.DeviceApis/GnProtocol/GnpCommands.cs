namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// Ready-made request packets in the older form (subcommand as Data[0]). Each access gives a
    /// new packet.
    /// </summary>
    public static class GnpCommands
    {
        public static GnpPacket GnpIdentId => Ident(IDENTSubcommand.ID);

        public static GnpPacket GnpIdentVersion => Ident(IDENTSubcommand.VERSION);

        public static GnpPacket GnpIdentType => Ident(IDENTSubcommand.TYPE);

        private static GnpPacket Ident(IDENTSubcommand subcommand) => new GnpPacket
        {
            Command = Subcommand.IdentCommand,
            Type = GnpPacket.PacketType.GN_GET,
            Data = new byte[] { (byte)subcommand }
        };
    }
}
