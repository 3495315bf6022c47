namespace CydaZo
{
    /// <summary>
    /// Tells whether the system is installing a driver for a device that just arrived.
    /// </summary>
    public interface IDriverService
    {
        bool IsDriverInstallationInProgress();
    }
}
