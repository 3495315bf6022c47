// SKELETON (to be filled): Stand-in for the native MxUvc camera firmware update library.
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace MxUvcFwuWrapper
{
    public enum Status
    {
        ConnectingToService,
        StartingUpdateProcess,
        StartedUpdate,
        FlashingImage,
        ImageFlashCompleted,
        VersionMismatch,
        ImageFileCorrupt,
        UndefinedError
    }

    public delegate void ProgressHandler(Status status, int percent);

    public class MxUvcFwUpdateApi : IDisposable
    {
        public void SetProgressHandler(ProgressHandler handler) => throw new NotImplementedException();

        public bool UpdateFirmware(ProductId productId, SerialNumber serialNumber, string imageFile) => throw new NotImplementedException();

        public void Dispose()
        {
        }
    }
}
