/*
 * Mutable child record kept on a dongle; the type and serial number stay null unless those queries
 * succeeded.
 */
namespace CytaDor.DeviceApis.ChildDeviceScanning
{
    internal class InternalChildInfo
    {
        public string Name { get; set; }

        public int? MajorType { get; set; }

        public int? SubType { get; set; }

        public string SerialNumber { get; set; }

        public bool SupportsGnProtocol { get; set; }
    }
}
