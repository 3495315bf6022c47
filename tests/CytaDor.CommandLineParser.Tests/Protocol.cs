namespace CytaDor.CommandLineParser.Tests
{
    /// <summary>
    /// An enum option value.
    /// </summary>
    public enum Protocol
    {
        Usb,
        Ota
    }
}
