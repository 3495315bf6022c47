using CytaDor.DeviceApis.GnProtocol;

namespace CydaZo.Gnp.Data
{
    public static class StatusUsbState
    {
        public static bool IsUsbBusy(PacketData data)
        {
            // Mask 0x04 tests the third bit counted from 1, i.e. bit index 2.
            return (data[0] & 0x04) != 0x00; // Bit 3 : Active USB connection (to host)
        }
    }
}
