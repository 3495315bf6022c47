// Stand-in for the GN protocol transport over USB HID reports: hands each packet to the simulated
// device, which answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging;
using Stubs.Devices;

namespace CytaDor.DeviceApis.GnProtocol.UsbHid
{
    /// <summary>
    /// Sends GN protocol packets to a simulated device, or to the one reached through it at the
    /// packet's address. A NACK throws GnpNackException; a device that is gone throws IOException.
    /// The event packets a device sends back (over the air update) arrive shortly after, on
    /// another thread.
    /// </summary>
    public class GnProtocolOverUsbHid : IGnProtocol
    {
        private const int EventDelayMilliseconds = 200;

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
            var events = new List<GnpPacket>();
            Address address = (Address)packet.DestinationAddress;
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = devices.FirstOrDefault(d => d.IsHid && d.InstanceId.ToString() == deviceInstanceId)
                    ?? throw new IOException($"The HID device {deviceInstanceId} is not attached.");
                reply = device.Reach(devices, address).Answer(address, packet.Command, payload, events, out bool stateChanged);
                return stateChanged;
            });

            logger?.LogDebug("GNP {Type} to {Address}, command {Command}, payload [{Payload}]: {Reply}",
                packet.Type, packet.DestinationAddress, packet.Command, BitConverter.ToString(payload), reply == null ? "NACK" : BitConverter.ToString(reply));
            if (events.Count > 0)
            {
                Task.Delay(EventDelayMilliseconds).ContinueWith(_ =>
                    events.ForEach(e => GnProtocolEventPacketReceived?.Invoke(this, new GnProtocolPacketInputEventArgs(e))));
            }

            return reply;
        }
    }
}
