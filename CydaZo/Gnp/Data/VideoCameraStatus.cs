/*
 * Decides from the first status byte whether the camera is streaming: values 1 to 3 count as busy,
 * while 0 and any value outside the private enum, such as 4, count as idle.
 */
using CytaDor.DeviceApis.GnProtocol;
using System;

namespace CydaZo.Gnp.Data
{
    public static class VideoCameraStatus
    {
        private enum Status : byte
        {
            Off = 0,
            VideoStreaming = 1,
            AudioStreaming = 2,
            VideoAndAudioStreaming = 3
        }

        public static bool IsBusyStatus(PacketData data)
        {
            var statusByte = data[0];
            var validStatusByte = Enum.IsDefined(typeof(Status), statusByte);

            return validStatusByte && statusByte != (byte)Status.Off;
        }
    }
}
