// Stand-in for a device's firmware update from a file on its own USB mass-storage drive (GN
// protocol DFU command, subcommand 3): the device shows the drive, takes the image copied onto it
// and programs itself.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Stubs.Devices
{
    /// <summary>
    /// ACCEPT_FILE (step 0) reboots a device in normal mode into massStorage mode, where it shows a
    /// drive (UsbMassStorageDeviceScanner); FILE_TRANSFER_DONE (step 1), once an image is on the
    /// drive, reboots it into update mode, and after programming it reboots into normal mode with
    /// the image's version. Any other step NACKs.
    /// </summary>
    public static class SimulatedFileUpdate
    {
        public const byte FromFile = 0x03;

        public const string MassStorageMode = "massStorage";

        public const string UpdateMode = "update";

        private const byte AcceptFile = 0;

        private const byte FileTransferDone = 1;

        private static readonly TimeSpan ProgrammingTime = TimeSpan.FromSeconds(6);

        public static bool IsUpdating(SimulatedDevice device) => device.Mode == MassStorageMode || device.Mode == UpdateMode;

        /// <summary>
        /// Answers the DFU command with subcommand 3 and the step: the echoed subcommand, or null
        /// for a NACK.
        /// </summary>
        public static byte[] Answer(SimulatedDevice device, byte[] payload, out bool stateChanged)
        {
            stateChanged = false;
            int step = payload.Length > 1 ? payload[1] : -1;
            if (step == AcceptFile && !device.IsInDfuMode && !IsUpdating(device))
            {
                device.Mode = MassStorageMode;
                device.CopiedFirmwareVersion = null;
            }
            else if (step == FileTransferDone && device.Mode == MassStorageMode && device.CopiedFirmwareVersion != null)
            {
                device.Mode = UpdateMode;
                string serialNumber = device.SerialNumber;
                Task.Delay(ProgrammingTime).ContinueWith(_ => FinishProgramming(serialNumber));
            }
            else
            {
                return null;
            }

            device.Reboot();
            stateChanged = true;
            return new[] { FromFile };
        }

        private static void FinishProgramming(string serialNumber)
        {
            SimulatedDeviceList.Update(devices =>
            {
                SimulatedDevice device = devices.FirstOrDefault(d => d.Mode == UpdateMode && d.SerialNumber == serialNumber);
                if (device == null)
                {
                    return false;
                }

                device.Mode = "normal";
                device.FirmwareVersion = device.CopiedFirmwareVersion;
                device.CopiedFirmwareVersion = null;
                device.Reboot();
                return true;
            });
        }
    }
}
