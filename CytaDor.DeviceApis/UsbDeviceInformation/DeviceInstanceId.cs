namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// Identifies one attached device; its text form is what the user passes to -instanceid.
    /// </summary>
    public abstract class DeviceInstanceId
    {
        protected DeviceInstanceId(SerialNumber serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public SerialNumber SerialNumber { get; }

        public override bool Equals(object obj) => obj is DeviceInstanceId other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }
}
