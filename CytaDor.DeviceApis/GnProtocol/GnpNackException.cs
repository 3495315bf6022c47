using System;

namespace CytaDor.DeviceApis.GnProtocol
{
    /// <summary>
    /// The device answered a GN protocol packet with NACK: it does not support the request.
    /// </summary>
    public class GnpNackException : Exception
    {
        public GnpNackException(GnpPacket request)
            : base($"The device at GN protocol address {request.DestinationAddress} NACKed command {request.Command}" + (request.SubcommandId.HasValue ? $", subcommand {request.SubcommandId}." : "."))
        {
            Request = request;
        }

        public GnpPacket Request { get; }
    }
}
