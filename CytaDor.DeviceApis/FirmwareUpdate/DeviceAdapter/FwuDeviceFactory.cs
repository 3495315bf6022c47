/*
 * Matches USB vendor and product IDs against a catalogue of <device> XML elements and builds
 * device objects from the matching entry. IsKnownDevice only reports whether an entry matches in
 * either mode. CreateFwuDevice matches normal-mode IDs, opens the hardware through FwuDevice and
 * then copies settings from the entry's child elements onto it. CreateRecoverableDevice and
 * CreateOtaDevice match update-mode IDs and build plain objects from the catalogue alone, without
 * talking to the device. IDs are compared as text, "0x" followed by four upper-case hex digits, so
 * catalogue attributes have to be written in exactly that form. CreateFwuDevice can reject a
 * matching entry after querying the device and move on to the next entry, while the other methods
 * stop at the first match.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Xml;
  using CytaDor.DeviceApis.GnProtocol;
  using CytaDor.DeviceApis.UsbDeviceInformation;
  using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
  using Microsoft.Extensions.Logging;

  /// <summary>
  /// Each method scans the catalogue's &lt;device&gt; elements in order. Every &lt;device&gt; must
  /// have all four VID/PID attributes, or an XmlException is thrown even if an earlier entry would
  /// have matched.
  /// </summary>
  public class FwuDeviceFactory : IFwuDeviceFactory
  {
    /// <summary>
    /// Update-mode product ID that makes CreateFwuDevice ask the device for its type before
    /// accepting it.
    /// </summary>
    private const int COPENHAGEN_ADVANCE_DFU_MODE_PID = 0x1060;

    /// <summary>
    /// Handed to every FwuDevice built here, which passes it on to its HID device and GN protocol
    /// handler.
    /// </summary>
    private readonly ILogger logger;

    public FwuDeviceFactory(ILogger logger)
    {
      this.logger = logger;
    }

    public bool IsKnownDevice(VendorId vid, ProductId pid, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch, IDeviceFwuInfoRepository deviceFwuInfo)
    {
      normalModeVidPidMatch = false;
      fwUpdateModeVidPidMatch = false;

      // For example, vendor 0xB0E becomes "0x0B0E". string.Equals compares ordinally and is
      // case-sensitive, so a catalogue value written as "0x0b0e" or "0xB0E" never matches.
      string vendorId = string.Format("0x{0:X04}", vid.Value);
      string productId = string.Format("0x{0:X04}", pid.Value);

      foreach (XmlNode deviceNode in deviceFwuInfo.Select(d => d.Node))
      {
        if (deviceNode.Attributes["usbVendorId"] == null)
        {
          throw new XmlException("Missing 'usbVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbProductId"] == null)
        {
          throw new XmlException("Missing 'usbProductId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuVendorId"] == null)
        {
          throw new XmlException("Missing 'usbDfuVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuProductId"] == null)
        {
          throw new XmlException("Missing 'usbDfuProductId' attribute on <device> element");
        }

        // Both flags are set from the same entry. On a true result they describe the matching
        // entry. On a false result both end up false, either from the last entry checked or from
        // their initial values when the catalogue is empty.
        normalModeVidPidMatch = vendorId.Equals(deviceNode.Attributes["usbVendorId"].Value) && productId.Equals(deviceNode.Attributes["usbProductId"].Value);
        fwUpdateModeVidPidMatch = vendorId.Equals(deviceNode.Attributes["usbDfuVendorId"].Value) && productId.Equals(deviceNode.Attributes["usbDfuProductId"].Value);
        if (normalModeVidPidMatch || fwUpdateModeVidPidMatch)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Only normal-mode IDs select an entry. The returned device has the HID device open and
    /// belongs to the caller, who must dispose it. Null means no entry matched, or every matching
    /// entry was rejected by the checks below.
    /// </summary>
    public FwuDevice CreateFwuDevice(UsbHidDeviceInfo hidDeviceInfo, IDeviceFwuInfoRepository deviceFwuInfo)
    {
      string normalModeVendorId = string.Format("0x{0:X04}", hidDeviceInfo.VendorId.Value);
      string normalModeProductId = string.Format("0x{0:X04}", hidDeviceInfo.ProductId.Value);

      foreach (XmlNode deviceNode in deviceFwuInfo.Select(d => d.Node))
      {
        if (deviceNode.Attributes["usbVendorId"] == null)
        {
          throw new XmlException("Missing 'usbVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbProductId"] == null)
        {
          throw new XmlException("Missing 'usbProductId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuVendorId"] == null)
        {
          throw new XmlException("Missing 'usbDfuVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuProductId"] == null)
        {
          throw new XmlException("Missing 'usbDfuProductId' attribute on <device> element");
        }

        if (normalModeVendorId.Equals(deviceNode.Attributes["usbVendorId"].Value) && normalModeProductId.Equals(deviceNode.Attributes["usbProductId"].Value))
        {
          XmlNodeList deviceChildren = deviceNode.ChildNodes;
          // This check applies only to a matching entry, so an entry without children elsewhere in
          // the catalogue goes unnoticed.
          if (deviceChildren == null || deviceChildren.Count == 0)
          {
            throw new XmlException("Missing device child elements");
          }

          // Determine gnp address before creating device
          int primaryGnpAddress = 1;
          // The address has to be known before the constructor runs, because a device with GN
          // protocol support reads its firmware version at this address while being built. The
          // first primaryGnpAddress element wins, the default is 1, and non-numeric text makes
          // int.Parse throw a FormatException.
          foreach (XmlNode child in deviceChildren)
          {
            if (child.Name.Equals("primaryGnpAddress"))
            {
              primaryGnpAddress = int.Parse(child.InnerText);
              break;
            }
          }

          // If the constructor throws, the exception leaves this method without being caught, so
          // later catalogue entries are not tried.
          FwuDevice device = new FwuDevice(this.logger, hidDeviceInfo, primaryGnpAddress);

          string hex = deviceNode.Attributes["usbDfuVendorId"].Value;
          // Substring(2) drops the "0x" prefix before parsing as hex, so "0x0A1B" gives 2587. A
          // value shorter than two characters makes Substring throw.
          device.FirmwareUpdateModeVendorId = new VendorId(int.Parse(hex.Substring(2), NumberStyles.HexNumber));

          hex = deviceNode.Attributes["usbDfuProductId"].Value;
          device.FirmwareUpdateModeProductId = new ProductId(int.Parse(hex.Substring(2), NumberStyles.HexNumber));

          // A repeated element overwrites the value set by an earlier one. bool.Parse ignores case
          // and surrounding white space, so "True" works, while "1" or "yes" throws a
          // FormatException.
          foreach (XmlNode child in deviceChildren)
          {
            switch (child.Name)
            {
              case "fwInfoUrl":
                device.FirmwareInfoUrl = child.InnerText;
                break;
              case "fwUpdateProtocolId":
                device.FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)int.Parse(child.InnerText);
                break;
              case "fwUpdateModeCommandType":
                device.FirmwareUpdateModeCommandType = child.InnerText;
                break;
              case "fwUpdateDurationInSecs":
                device.FirmwareUpdateDurationInSeconds = int.Parse(child.InnerText);
                break;
              case "requiresLanguagePackRegion":
                device.SupportsLanguagePackRegion = bool.Parse(child.InnerText);
                break;
              case "requiresTunePackRegion":
                device.SupportsTunePackRegion = bool.Parse(child.InnerText);
                break;
              case "requiresLanguageSelection":
                device.SupportsLanguageCode = bool.Parse(child.InnerText);
                break;
              case "allowFirmwareDowngrade":
                device.AllowFirmwareDowngrade = bool.Parse(child.InnerText);
                break;
              case "canBeRecoveredFromFailedUpdate":
                device.CanBeRecoveredFromFailedUpdate = bool.Parse(child.InnerText);
                break;
              case "isSelfPowered":
                device.IsSelfPowered = bool.Parse(child.InnerText);
                break;
              case "mustBePowerCycledAfterFwUpdate":
                device.MustBePowerCycledAfterFirmwareUpdate = bool.Parse(child.InnerText);
                break;
              case "mustBeDockedInCradleAfterFwUpdate":
                device.MustBeDockedInCradleAfterFirmwareUpdate = bool.Parse(child.InnerText);
                break;
              case "hasGnpAddress2":
                device.HasGnpAddress2 = bool.Parse(child.InnerText);
                break;
              case "hasDockableHeadset":
                device.HasDockableHeadset = bool.Parse(child.InnerText);
                break;
              case "primaryGnpAddress":
                // Skip - read earlier
                break;
              default:
                // Comment nodes, whose Name is "#comment", also end up here.
                Trace.WriteLine("Unknown child element: " + child.Name);
                break;
            }
          }

          if (deviceNode.Attributes["productTypeId"] != null)
          {
            try
            {
              int primaryMajorDeviceType, primaryAppId;
              device.GetDeviceType(out primaryMajorDeviceType, out primaryAppId, (int)device.PrimaryGnpAddress);
              // The type bytes are combined high byte first. Major type 0x12 with identifier 0x34
              // gives 0x1234, which is compared as the text "0x1234".
              int productTypeId = primaryMajorDeviceType * 256 + primaryAppId;
              if (!string.Format("0x{0:X04}", productTypeId).Equals(deviceNode.Attributes["productTypeId"].Value))
              {
                // Not the correct physical device -> dispose it
                device.Dispose();
                // Moving on to the next entry lets several catalogue entries share the same
                // normal-mode IDs and be told apart by productTypeId. The first entry whose type
                // matches wins.
                continue;
              }
            }
            catch (Exception)
            {
              // Not the correct physical device -> dispose it
              device.Dispose();
              // Any failure of the type query, such as a NACK, a timeout or a response that is too
              // short, is treated as a mismatch.
              continue;
            }
          }

          //--- BEGIN workaround for private Lead 7 VID/PIDs from OmniSpeak2
          if (device.FirmwareUpdateModeProductId.Value == COPENHAGEN_ADVANCE_DFU_MODE_PID)
          {
            try
            {
              int primaryMajorDeviceType, primaryAppId;
              device.GetDeviceType(out primaryMajorDeviceType, out primaryAppId, (int)device.PrimaryGnpAddress);
              // Major type 0 with identifier 68 gives 68 and the device is dropped. Major type 1
              // with identifier 68 gives 324 and the device is kept.
              if (primaryMajorDeviceType * 256 + primaryAppId == 68)
              {
                // Private Lead 7 VID/PID -> dispose it
                device.Dispose();
                continue;
              }
            }
            catch (Exception)
            {
              // Not the correct physical device -> dispose it
              device.Dispose();
              continue;
            }
          }
          //--- END workaround for private Lead 7 VID/PIDs from OmniSpeak2

          //--- BEGIN workaround private vendor collection for Peak2 which yields exception during enumeration
          if (device.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Conexant &&
              device.NormalModeVendorId == device.FirmwareUpdateModeVendorId &&
              device.NormalModeProductId == device.FirmwareUpdateModeProductId)
          {
            // Any is true when at least one top-level collection reports main usage page 0xFF99. A
            // device with no top-level collections passes this check.
            if (hidDeviceInfo.TopLevelCollections.Any(x => x.MainUsagePage == 0xFF99))
            {
              // Device exposes the private vendor collection - dispose it
              device.Dispose();
              continue;
            }
          }
          //--- END workaround private vendor collection for Peak2 which yields exception during enumeration

          // All info read from device as expected
          return device;
        }
      }

      // Device with current VID/PID not found in device settings
      return null;
    }

    /// <summary>
    /// Only update-mode IDs select an entry, and nothing is read from the device itself. The
    /// entry's name attribute is read without a null check, so an entry without it throws a
    /// NullReferenceException.
    /// </summary>
    public RecoverableDevice CreateRecoverableDevice(VendorId vid, ProductId pid, IDeviceFwuInfoRepository deviceFwuInfo)
    {
      string fwUpdateModeVendorId = string.Format("0x{0:X04}", vid.Value);
      string fwUpdateModeProductId = string.Format("0x{0:X04}", pid.Value);

      foreach (XmlNode deviceNode in deviceFwuInfo.Select(d => d.Node))
      {
        if (deviceNode.Attributes["usbVendorId"] == null)
        {
          throw new XmlException("Missing 'usbVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbProductId"] == null)
        {
          throw new XmlException("Missing 'usbProductId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuVendorId"] == null)
        {
          throw new XmlException("Missing 'usbDfuVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuProductId"] == null)
        {
          throw new XmlException("Missing 'usbDfuProductId' attribute on <device> element");
        }

        if (fwUpdateModeVendorId.Equals(deviceNode.Attributes["usbDfuVendorId"].Value) && fwUpdateModeProductId.Equals(deviceNode.Attributes["usbDfuProductId"].Value))
        {
          RecoverableDevice device = new RecoverableDevice()
                                     {
                                       FirmwareUpdateModeVendorId = vid,
                                       FirmwareUpdateModeProductId = pid,
                                       Name = deviceNode.Attributes["name"].Value,
                                     };

          XmlNodeList deviceChildren = deviceNode.ChildNodes;
          if (deviceChildren == null || deviceChildren.Count == 0)
          {
            throw new XmlException("Missing device child elements");
          }

          // There is no default branch, so elements not listed here are skipped silently.
          // allowFirmwareDowngrade, fwUpdateModeCommandType and hasGnpAddress2, among others, are
          // not read by this method.
          foreach (XmlNode child in deviceChildren)
          {
            switch (child.Name)
            {
              case "fwInfoUrl":
                device.FirmwareInfoUrl = child.InnerText;
                break;
              case "fwUpdateProtocolId":
                device.FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)int.Parse(child.InnerText);
                break;
              case "fwUpdateDurationInSecs":
                device.FirmwareUpdateDurationInSeconds = int.Parse(child.InnerText);
                break;
              case "requiresLanguagePackRegion":
                device.SupportsLanguagePackRegion = bool.Parse(child.InnerText);
                break;
              case "requiresTunePackRegion":
                device.SupportsTunePackRegion = bool.Parse(child.InnerText);
                break;
              case "requiresLanguageSelection":
                device.SupportsLanguageCode = bool.Parse(child.InnerText);
                break;
              case "isSelfPowered":
                device.IsSelfPowered = bool.Parse(child.InnerText);
                break;
              case "mustBePowerCycledAfterFwUpdate":
                device.MustBePowerCycledAfterFirmwareUpdate = bool.Parse(child.InnerText);
                break;
              case "hasDockableHeadset":
                device.HasDockableHeadset = bool.Parse(child.InnerText);
                break;
            }
          }

          // Returns the first entry whose update-mode IDs match, with no check against the device.
          return device;
        }
      }

      // Device with current VID/PID not found in device settings
      return null;
    }

    /// <summary>
    /// Only update-mode IDs are matched.
    /// </summary>
    public FwuOtaDevice CreateOtaDevice(VendorId dfuVid, ProductId dfuPid, IDeviceFwuInfoRepository deviceFwuInfo, Address targetGnpAddress)
    {
      // Same "0x" plus four upper-case hex digit form as the catalogue attributes.
      string fwUpdateModeVendorId = string.Format("0x{0:X04}", dfuVid.Value);
      string fwUpdateModeProductId = string.Format("0x{0:X04}", dfuPid.Value);

      foreach (XmlNode deviceNode in deviceFwuInfo.Select(d => d.Node))
      {
        if (deviceNode.Attributes["usbVendorId"] == null)
        {
          throw new XmlException("Missing 'usbVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbProductId"] == null)
        {
          throw new XmlException("Missing 'usbProductId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuVendorId"] == null)
        {
          throw new XmlException("Missing 'usbDfuVendorId' attribute on <device> element");
        }

        if (deviceNode.Attributes["usbDfuProductId"] == null)
        {
          throw new XmlException("Missing 'usbDfuProductId' attribute on <device> element");
        }

        if (fwUpdateModeVendorId.Equals(deviceNode.Attributes["usbDfuVendorId"].Value) && fwUpdateModeProductId.Equals(deviceNode.Attributes["usbDfuProductId"].Value))
        {
          // The address is stored as a plain int, so it is only carried along for later use and is
          // not used to reach the device here.
          FwuOtaDevice device = new FwuOtaDevice()
          {
            FirmwareUpdateModeVendorId = dfuVid,
            FirmwareUpdateModeProductId = dfuPid,
            Name = deviceNode.Attributes["name"].Value,
            TargetGnpAddress = (int)targetGnpAddress,
          };

          XmlNodeList deviceChildren = deviceNode.ChildNodes;
          if (deviceChildren == null || deviceChildren.Count == 0)
          {
            throw new XmlException("Missing device child elements");
          }

          // Only these five elements are copied, and any other element is skipped without being
          // traced.
          foreach (XmlNode child in deviceChildren)
          {
            switch (child.Name)
            {
              case "isSelfPowered":
                device.IsSelfPowered = bool.Parse(child.InnerText);
                break;
              case "mustBeDockedInCradleAfterFwUpdate":
                device.MustBeDockedInCradleAfterFwUpdate = bool.Parse(child.InnerText);
                break;
              case "allowFirmwareDowngrade":
                device.AllowFirmwareDowngrade = bool.Parse(child.InnerText);
                break;
              case "fwUpdateProtocolId":
                device.FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)int.Parse(child.InnerText);
                break;
              case "requiresLanguageSelection":
                device.SupportsLanguageCode = bool.Parse(child.InnerText);
                break;
            }
          }

          return device;
        }
      }

      // Device with current VID/PID not found in device settings
      return null;
    }
  }
}
