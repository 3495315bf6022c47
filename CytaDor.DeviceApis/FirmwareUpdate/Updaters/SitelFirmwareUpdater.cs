// SKELETON (to be filled)
using System;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class SitelFirmwareUpdater : IFirmwareUpdater
    {
        internal SitelFirmwareUpdater(IDevice device, string firmwareFile)
        {
            throw new NotImplementedException();
        }

        internal SitelFirmwareUpdater(IRecoverableDevice recoverableDevice, string firmwareFile)
        {
            throw new NotImplementedException();
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public int LanguagePackRegion { get; set; }

        public int LanguageCode { get; set; }

        public int TunePackRegion { get; set; }

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }

        public PreconditionStatusCode PreconditionStatus { get; }

        public FirmwareVersion FirmwareFileVersion { get; }

        public Version DeviceFirmwareVersion { get; }

        public FirmwareBuildVector BuildVectorInfo { get; }

        public bool StartUpdate() => throw new NotImplementedException();

        public TimeSpan GetMaxUpdateTimeout() => throw new NotImplementedException();

        public void Dispose()
        {
        }

        public class UpdateTarget
        {
            public UpdateTarget(int updateOrder, SitelHidFwuWrapper.Target target, string filename, string targetName, string subtargetName, bool headsetTarget)
            {
                UpdateOrder = updateOrder;
                HeadsetTarget = headsetTarget;
            }

            public int UpdateOrder { get; }

            public bool HeadsetTarget { get; }
        }
    }
}
