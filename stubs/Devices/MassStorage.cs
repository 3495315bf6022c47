// SKELETON (to be filled): Stand-in for the USB mass storage copy and its scanner.
using System;

namespace MassStorageFirmwareUpdate
{
    public delegate void FileCopyProgressHandler(double percentage, ref bool cancel);

    public delegate void FileCopyCompleteHandler();

    public interface IMassStorageDevice
    {
        event FileCopyProgressHandler OnFileCopyProgressChanged;

        event FileCopyCompleteHandler OnFileCopyComplete;

        void CopyToDrive(string sourceFile, string targetFilename);
    }

    public static class UsbMassStorageDeviceScanner
    {
        public static IMassStorageDevice Scan(string serialNumber) => throw new NotImplementedException();
    }
}
