/*
 * Returns the device information formatter for a chosen output format.
 */
namespace CydaZo.Output
{
    public interface IDeviceInfoFormatterFactory
    {
        IDeviceInfoFormatter Create(OutputFormat outputFormat);
    }
}
