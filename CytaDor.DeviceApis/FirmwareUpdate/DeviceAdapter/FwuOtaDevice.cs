/*
 * Plain settings holder for a device updated at a GNP address, filled by
 * FwuDeviceFactory.CreateOtaDevice from the catalogue entry matching its update-mode vendor and
 * product IDs.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
  using CytaDor.DeviceApis.UsbDeviceInformation;

  public class FwuOtaDevice : IOtaDevice
  {
    public string Name { get; set; }

    public VendorId FirmwareUpdateModeVendorId { get; set; } // DFU mode

    public ProductId FirmwareUpdateModeProductId { get; set; } // DFU mode

    public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; set; }

    public int TargetGnpAddress { get; set; }

    public bool IsSelfPowered { get; set; }

    public bool MustBeDockedInCradleAfterFwUpdate { get; set; }

    public bool AllowFirmwareDowngrade { get; set; }

    public bool SupportsLanguageCode { get; set; }
  }
}
