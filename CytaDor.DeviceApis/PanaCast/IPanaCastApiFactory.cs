namespace CytaDor.DeviceApis.PanaCast
{
    /// <summary>
    /// Opens the PanaCast camera API; dispose each API object after use.
    /// </summary>
    public interface IPanaCastApiFactory
    {
        IPanaCastApi CreateApi();
    }
}
