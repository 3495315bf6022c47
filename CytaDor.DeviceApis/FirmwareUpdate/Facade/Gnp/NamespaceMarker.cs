namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp
{
    /// <summary>
    /// CydaZo imports this namespace but uses no type from it; this type makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
