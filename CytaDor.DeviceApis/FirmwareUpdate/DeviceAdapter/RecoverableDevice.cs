using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    /// <summary>
    /// Catalogue data of a device found in firmware update mode; it opens no USB connection.
    /// </summary>
    public class RecoverableDevice : IRecoverableDevice
    {
        /// <summary>
        /// The Motion Office offered for recovery when it cannot be opened as a normal device. The
        /// code names no update protocol for it; Dranebex is our choice.
        /// </summary>
        public static readonly RecoverableDevice MotionOffice = new RecoverableDevice
        {
            Name = "Fenlario Motion Office",
            FirmwareUpdateModeVendorId = VendorId.Fenlario,
            FirmwareUpdateModeProductId = ProductId.MotionOffice,
            FirmwareUpdateProtocolId = FirmwareUpdateProtocolId.Dranebex
        };

        public string Name { get; set; }

        public VendorId FirmwareUpdateModeVendorId { get; set; }

        public ProductId FirmwareUpdateModeProductId { get; set; }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; set; }

        public int FirmwareUpdateDurationInSeconds { get; set; }

        public string FirmwareInfoUrl { get; set; }

        public bool SupportsLanguagePackRegion { get; set; }

        public bool SupportsTunePackRegion { get; set; }

        public bool SupportsLanguageCode { get; set; }

        public bool IsSelfPowered { get; set; }

        public bool MustBePowerCycledAfterFirmwareUpdate { get; set; }

        public bool HasDockableHeadset { get; set; }

        public override string ToString() => Name;
    }
}
