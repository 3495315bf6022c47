// SKELETON (to be filled): Stand-in for the native Sitel HID firmware update library.
using System;

namespace SitelHidFwuWrapper
{
    public enum Status
    {
        DOWNLOAD_STARTED,
        MEMORY_ERASING,
        MEMORY_WRITING,
        MEMORY_VERIFYING,
        DOWNLOAD_COMPLETE,
        ERROR_MODEL_NUMBER,
        ERROR_UPGRADE_NOT_ALLOWED,
        ERROR_HALT_FAIL,
        ERROR_UNDEFINED,
        ERROR_MEMCHECKSUM,
        ERROR_SYSTEM,
        ERROR_OUT_OF_MEMORY
    }

    public enum Target
    {
        TARGET_MAIN
    }

    public delegate void ProgressHandler(Status status, int percent);

    public delegate void DevicePresentHandler(bool headsetPresent);

    public delegate void DeviceAbsentHandler();

    public class SitelHidFwUpdateApi
    {
        public void Init(string logFile) => throw new NotImplementedException();
        public void SetProgressHandler(ProgressHandler handler) => throw new NotImplementedException();
        public void SetDevicePresentHandler(DevicePresentHandler handler) => throw new NotImplementedException();
        public void SetDeviceAbsentHandler(DeviceAbsentHandler handler) => throw new NotImplementedException();
        public bool OpenDevice(int vendorId, int productId) => throw new NotImplementedException();
        public void CloseDevice() => throw new NotImplementedException();
        public void Cleanup() => throw new NotImplementedException();
        public void BootNormal() => throw new NotImplementedException();
        public bool FirmwareUpdate(Target target, string path) => throw new NotImplementedException();
    }
}
