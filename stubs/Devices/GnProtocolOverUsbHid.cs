// Stand-in for the GN protocol transport over USB HID reports: hands each packet to the simulated
// device, which answers it.
using System;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging;
using Stubs.Devices;

namespace CytaDor.DeviceApis.GnProtocol.UsbHid
{
    /// <summary>
    /// Sends GN protocol packets to a simulated device. A NACK throws GnpNackException; a device
    /// that is gone throws IOException. The simulated devices send no events of their own.
    /// </summary>
    public class GnProtocolOverUsbHid : IGnProtocol
    {
        private readonly ILogger logger;
        private readonly string deviceInstanceId;

        public GnProtocolOverUsbHid(ILogger logger, UsbHidDevice device)
        {
            if (!device.HasGnProtocolSupport)
            {
                throw new InvalidOperationException($"The device {device.DeviceInstanceId} speaks no GN protocol.");
            }

            this.logger = logger;
            this.deviceInstanceId = device.DeviceInstanceId;
        }

        public event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;

        public GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet)
        {
            byte[] reply = Exchange(packet);
            if (reply == null)
            {
                throw new GnpNackException(packet);
            }

            return packet.CreateResponse(reply);
        }

        public void SendGnProtocolPacket(GnpPacket packet)
        {
            Exchange(packet);
        }

        public void Dispose()
        {
        }

        private byte[] Exchange(GnpPacket packet)
        {
            byte[] payload = packet.GetPayload();
            byte[] reply = null;
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = devices.FirstOrDefault(d => d.IsHid && d.InstanceId.ToString() == deviceInstanceId)
                    ?? throw new IOException($"The HID device {deviceInstanceId} is not attached.");
                reply = device.Answer((Address)packet.DestinationAddress, packet.Command, payload, out bool stateChanged);
                return stateChanged;
            });

            logger?.LogDebug("GNP {Type} to {Address}, command {Command}, payload [{Payload}]: {Reply}",
                packet.Type, packet.DestinationAddress, packet.Command, BitConverter.ToString(payload), reply == null ? "NACK" : BitConverter.ToString(reply));
            return reply;
        }
    }
}
