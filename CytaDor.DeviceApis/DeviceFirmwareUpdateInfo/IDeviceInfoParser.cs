namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    /// <summary>
    /// Reads device firmware update info files into one repository.
    /// </summary>
    public interface IDeviceInfoParser
    {
        IDeviceFwuInfoRepository LoadFrom(string[] files);
    }
}
