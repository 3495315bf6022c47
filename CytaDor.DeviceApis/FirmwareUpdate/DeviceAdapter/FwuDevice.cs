namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using CytaDor.DeviceApis.GnProtocol;
  using CytaDor.DeviceApis.GnProtocol.UsbHid;
  using System.Linq;
  using CytaDor.DeviceApis.UsbDeviceInformation;
  using CytaDor.DeviceApis.UsbHidDevices;
  using Microsoft.Extensions.Logging;

  /// <summary>
  /// Wraps one USB HID device; GN protocol calls only work when the device reports GN protocol
  /// support, otherwise they throw InvalidOperationException.
  /// </summary>
  public class FwuDevice : IDevice, IDisposable
  {
    public GnProtocol.IGnProtocol GnProtocolHandler { get; private set; }

    public IUsbHidDevice HidDevice { get; private set; }

    public VendorId NormalModeVendorId { get; private set; }

    public ProductId NormalModeProductId { get; private set; }

    public VendorId FirmwareUpdateModeVendorId { get; set; }

    public ProductId FirmwareUpdateModeProductId { get; set; }

    public string Name { get; private set; }

    public DeviceInstanceId DeviceInstanceId { get; private set; }

    public FirmwareVersion FirmwareVersion { get; private set; }

    public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; set; }

    /// <summary>
    /// Further protocols the device may be updated with; empty unless set.
    /// </summary>
    public IReadOnlyCollection<FirmwareUpdateProtocolId> AlternativeFirmwareUpdateProtocolIds { get; set; } = new List<FirmwareUpdateProtocolId>();

    public Address PrimaryGnpAddress { get; set; }

    public bool HasGnProtocolSupport { get; private set; }

    public bool HasGnpAddress2 { get; set; }

    public bool HasDockableHeadset { get; set; }

    public bool SupportsLanguagePackRegion { get; set; }

    public bool SupportsTunePackRegion { get; set; }

    public bool SupportsLanguageCode { get; set; }

    public bool IsSelfPowered { get; set; }

    public bool AllowFirmwareDowngrade { get; set; }

    public bool CanBeRecoveredFromFailedUpdate { get; set; }

    public bool MustBePowerCycledAfterFirmwareUpdate { get; set; }

    public bool MustBeDockedInCradleAfterFirmwareUpdate { get; set; }

    public int FirmwareUpdateDurationInSeconds { get; set; }

    public string FirmwareInfoUrl { get; set; }

    /// <summary>
    /// Gets or sets the type of command to use when entering the fw-update mode.
    /// Supported values:
    /// "hid_feature" = Send a HID feature report.
    /// "gnp_write"   = Send a GN Protocol request packet.
    /// "gnp_event"   = Send a GN Protocol event packet.
    /// </summary>
    public string FirmwareUpdateModeCommandType { get; set; }

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="logger">Logger handed to the HID device and the GN protocol handler.</param>
    /// <param name="hidDeviceInfo">UsbHidDeviceInfo instance with information about device to connect to.</param>
    /// <param name="gnpAddress">The GNP address of the device (default = 1).</param>
    public FwuDevice(ILogger logger, UsbHidDeviceInfo hidDeviceInfo, int gnpAddress = 1)
    {
      // The HID device is opened first because every other property below is read from it.
      var hidDevice = new UsbHidDevice(logger, hidDeviceInfo);
      this.HidDevice = hidDevice;

      this.NormalModeVendorId = this.HidDevice.VendorId;
      this.NormalModeProductId = this.HidDevice.ProductId;

      this.Name = this.HidDevice.Name;
      this.DeviceInstanceId = hidDeviceInfo.DeviceInstanceId;
      this.FirmwareVersion = this.HidDevice.FirmwareVersion;
      this.PrimaryGnpAddress = (Address)gnpAddress;
      this.HasGnProtocolSupport = this.HidDevice.HasGnProtocolSupport;

      // Both flags default to true so a catalogue entry without these elements still permits
      // downgrade and recovery.
      this.AllowFirmwareDowngrade = true;
      this.CanBeRecoveredFromFailedUpdate = true;

      // Without GN protocol support no handler is created, so FirmwareVersion keeps the value
      // reported by the HID layer.
      if (this.HasGnProtocolSupport)
      {
        this.GnProtocolHandler = new GnProtocolOverUsbHid(logger, hidDevice);
        // The subscription is removed again in Dispose; keep the two in step or the handler keeps
        // this instance alive.
        this.GnProtocolHandler.GnProtocolEventPacketReceived += this.OnGnProtocolEventPacketReceived;

        // Read some basic information from the device; when that fails, what was opened is
        // released before the exception goes on.
        try
        {
          this.FirmwareVersion = this.GetFirmwareVersion((int)this.PrimaryGnpAddress);
        }
        catch
        {
          this.Dispose();
          throw;
        }
      }
    }

    #endregion

    /// <summary>
    /// Send "Get Serial Number" message to device.
    /// </summary>
    /// <param name="targetGnpAddress">The GNP address of the targeted device.</param>
    /// <returns>The device serial number.</returns>
    public SerialNumber GetSerialNumber(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      // The shared command packet is modified in place, so its address and sequence number must be
      // set on every call.
      GnpPacket requestPacket = GnpCommands.GnpIdentId;
      requestPacket.DestinationAddress = (byte)targetGnpAddress;
      requestPacket.SequenceNumber = 0; // Ensure match between request and response packet
      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // The ASCII serial number fills the data after the echoed subcommand at offset 0; trailing
      // zero padding is dropped, so "ABCD\0" yields "ABCD".
      return SerialNumber.Parse(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
    }

    /// <summary>
    /// Send "Get Firmware Version" message to device.
    /// </summary>
    /// <param name="targetGnpAddress">The GNP address of the targeted device.</param>
    /// <returns>The device firmware version.</returns>
    public FirmwareVersion GetFirmwareVersion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = GnpCommands.GnpIdentVersion;
      requestPacket.DestinationAddress = (byte)targetGnpAddress;
      requestPacket.SequenceNumber = 0; // Ensure match between request and response packet
      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // The ASCII string starting at offset 1 must parse as System.Version, such as "1.2.3"; any
      // other text throws FormatException.
      return FirmwareVersion.Parse(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
    }

    /// <summary>
    /// Send "Get Graphics Firmware Version" message to device.
    /// </summary>
    /// <returns>The graphics firmware version.</returns>
    public Version GetGraphicsFirmwareVersion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      // The sub-command byte in Data selects what command 0x02 reads: 0x09 here, 0x06 the language
      // pack, 0x21 the tune pack, 0x07 and 0x22 the regions, 0x0E the value/service pack.
      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x09 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      return new Version(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
    }

    /// <summary>
    /// Send "Get Language Pack Firmware Version" message to device.
    /// </summary>
    /// <returns>The language pack firmware version.</returns>
    public Version GetLanguagePackFirmwareVersion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x06 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      return new Version(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
    }
    
    /// <summary>
    /// Send "Get Tune Pack Firmware Version" message to device.
    /// </summary>
    /// <returns>The tune pack firmware version.</returns>
    public Version GetTunePackFirmwareVersion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x21 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      return new Version(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
    }

    /// <summary>
    /// Send "GN Ident Type" message to device.
    /// </summary>
    public void GetDeviceType(out int majorType, out int identifier, int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = GnpCommands.GnpIdentType;
      requestPacket.DestinationAddress = (byte)targetGnpAddress;
      requestPacket.SequenceNumber = 0; // Ensure match between request and response packet
      GnpPacket result = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // Data[2] and Data[3] are the major type and identifier; the factory combines them as major
      // * 256 + identifier.
      majorType = result.Data[2];
      identifier = result.Data[3];
    }

    /// <summary>
    /// Send the command to put the device into firmware update mode
    /// </summary>
    public virtual void EnterFwUpdateMode()
    {
      // The command type comes from the catalogue; null or an unknown value matches no case, so
      // nothing is sent.
      switch (this.FirmwareUpdateModeCommandType)
      {
        case "hid_feature":
          // Send a HID feature report
          this.HidDevice.SetHidButtonOutput(11, 0xFF20, 0xFFF9, true);
          break;

        case "gnp_write":
          // Send a GN Protocol request packet
          if (!this.HasGnProtocolSupport)
          {
            throw new InvalidOperationException("GN protocol not supported");
          }

          GnpPacket requestPacket = new GnpPacket()
          {
            Command = Subcommand.DfuCommand,                          // start fw update
            Type = GnpPacket.PacketType.GN_SET,                        // GN_SET = 2
            DestinationAddress = (byte)this.PrimaryGnpAddress         // use primary GN address
          };

          this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
          break;

        case "gnp_event":
          // Send a GN Protocol event packet
          if (!this.HasGnProtocolSupport)
          {
            throw new InvalidOperationException("GN protocol not supported");
          }

          GnpPacket eventPacket = new GnpPacket()
          {
            Command = Subcommand.DfuCommand,                          // start fw update
            Type = GnpPacket.PacketType.GN_EVENT,                      // GN_EVENT = 0
            DestinationAddress = (byte)this.PrimaryGnpAddress         // use primary GN address
          };

          // No acknowledge from the firmware in case the Event packet has been sent, so we can't do
          // much about this error.
          try
          {
            this.GnProtocolHandler.SendGnProtocolPacket(eventPacket);
          }
          catch (Exception)
          {
          }

          break;

        default:
          // Otherwise do nothing
          break;
      }
    }

    /// <summary>
    /// Check if headset is docked in charging cradle.
    /// </summary>
    public bool IsHeadsetDocked()
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.StatusCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)this.PrimaryGnpAddress,
        Data = new byte[] { 0x1C }
      };

      GnpPacket result = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // Any nonzero byte counts as docked; this always asks the primary address, not a
      // caller-chosen one.
      return (result.Data[1] != 0);
    }

    /// <summary>
    /// Get language pack region code.
    /// </summary>
    /// <returns>The region code.</returns>
    public int GetLanguagePackRegion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x07 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // The region is the single byte Data[1], so it is always in the range 0..255.
      return responsePacket.Data[1];
    }

    /// <summary>
    /// Get tune pack region code.
    /// </summary>
    /// <returns>The tune pack region code.</returns>
    public int GetTunePackRegion(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x22 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      return responsePacket.Data[1];
    }

    /// <summary>
    /// Get language code.
    /// </summary>
    /// <returns>The language code.</returns>
    public int GetLanguageCode(int targetGnpAddress)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      GnpPacket requestPacket = new GnpPacket()
      {
        Command = 0x13,
        Type = GnpPacket.PacketType.GN_GET,
        DestinationAddress = (byte)targetGnpAddress,
        Data = new byte[] { 0x08 }
      };

      GnpPacket responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      // The language code is little-endian: Data[1] is the low byte and Data[2] the high byte. For
      // example, 0x09 and 0x04 give 0x0409.
      return (responsePacket.Data[1] + (responsePacket.Data[2] * 256));
    }

    /// <summary>
    /// Get the value/service pack string.
    /// </summary>
    public string GetValueAndServicePackString(int targetGnpAddress)
    {
      // Unlike the other readers, this does not check GN protocol support first, so with no
      // handler it fails on a null reference instead.
      GnpPacket requestPacket = new GnpPacket()
      {
        Command = Subcommand.IdentCommand,
        DestinationAddress = (byte)targetGnpAddress,
        Type = GnpPacket.PacketType.GN_GET,
        Data = new byte[] { 0x0E }
      };

      GnpPacket responsePacket;

      responsePacket = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(requestPacket);
      
      // A response with fewer than three bytes yields an empty string. The quick fix byte is
      // optional and counts as 0 when absent.
      if (responsePacket.Data != null && responsePacket.Data.Length > 2)
      {
        StringBuilder sb = new StringBuilder();
        byte valuePack = responsePacket.Data[1];
        byte servicePack = responsePacket.Data[2];
        byte quickfix = responsePacket.Data.Length > 3 ? responsePacket.Data[3] : (byte)0;

        if (valuePack != 0)
        {
          sb.AppendFormat("Value Pack {0}", valuePack);
        }

        if (servicePack != 0)
        {
          if (valuePack != 0)
          {
            sb.Append(", ");
          }

          sb.AppendFormat("Service Pack {0}", servicePack);
        }

        if (quickfix != 0)
        {
          // No separator is added before the quick fix text, so value 1, service 2, fix 3 gives
          // "Value Pack 1, Service Pack 2 Quick Fix 3".
          sb.AppendFormat(" Quick Fix {0}", quickfix);
        }

        return sb.ToString();
      }

      return string.Empty;
    }

    /// <summary>
    /// Send a GN protocol packet with a specific command id to the device 
    /// </summary>
    public byte[] SendGnpReadPacket(int targetGnpAddress, int command, byte[] data)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      // Make the parameter packet
      GnpPacket request = new GnpPacket()
      {
        DestinationAddress = (byte)targetGnpAddress,
        Type = GnpPacket.PacketType.GN_GET,       // GN_GET = 1
        Command = (byte)command,                       // any value
      };

      // Insert parameter 
      if (data != null && data.Length > 0)
      {
        request.Data = new byte[data.Length];
        Array.Copy(data, request.Data, data.Length);
      }

      // Send the packet to the device
      GnpPacket response;

      response = this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(request);
      // The raw payload is returned, including the leading byte at offset 0 that the other readers
      // skip.
      return response.Data;
    }

    /// <summary>
    /// Send a GN protocol packet with a specific command id to the device 
    /// </summary>
    public void SendGnpWritePacket(int targetGnpAddress, int command, byte[] data)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      // Make the parameter packet
      GnpPacket request = new GnpPacket()
      {
        DestinationAddress = (byte)targetGnpAddress,
        Type = GnpPacket.PacketType.GN_SET,        // GN_SET = 2
        Command = (byte)command,                       // any value
      };

      // Insert parameter 
      if (data != null && data.Length > 0)
      {
        request.Data = new byte[data.Length];
        Array.Copy(data, request.Data, data.Length);
      }

      // Send the packet to the device 
      this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(request);
    }

    /// <summary>
    /// Send a GN protocol packet with a specific command id to the device 
    /// </summary>
    public void SendGnpEventPacket(int targetGnpAddress, int command, byte[] data)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      // Make the parameter packet
      GnpPacket request = new GnpPacket()
      {
        DestinationAddress = (byte)targetGnpAddress,
        Type = GnpPacket.PacketType.GN_EVENT,       // GN_EVENT = 0
        Command = (byte)command,                       // any value
      };

      // Insert parameter 
      if (data != null && data.Length > 0)
      {
        request.Data = new byte[data.Length];
        Array.Copy(data, request.Data, data.Length);
      }

      // Send the packet to the device 
      this.GnProtocolHandler.SendGnProtocolPacket(request);
    }

    /// <summary>
    /// Reads the USB state at the primary GNP address: busy while bit 0x04 (an active USB
    /// connection to the host) is set. A device without this status answers with a NACK.
    /// </summary>
    public bool IsBusy()
    {
      return (this.SendGnpReadPacket(this.PrimaryGnpAddress, STATUSSubcommand.USB_STATE)[0] & 0x04) != 0;
    }

    /// <summary>
    /// Reads the camera status at the primary GNP address: busy while it streams video, audio or
    /// both (status 1 to 3). A device without a camera answers with a NACK.
    /// </summary>
    public bool IsCameraBusy()
    {
      byte status = this.SendGnpReadPacket(this.PrimaryGnpAddress, STATUSSubcommand.VIDEO_CAMERA)[0];
      return status >= 1 && status <= 3;
    }

    /// <summary>
    /// Reads the product id the device at the address has in firmware update mode, little-endian
    /// (0x76, 0x09 give 0x0976).
    /// </summary>
    public int GetDfuPid(Address targetGnpAddress)
    {
      PacketData data = this.SendGnpReadPacket(targetGnpAddress, IDENTSubcommand.DFU_PID);
      return data[0] + (data[1] * 256);
    }

    /// <summary>
    /// Reads the firmware update protocols the device at the address speaks, one id per byte.
    /// </summary>
    public IEnumerable<FirmwareUpdateProtocolId> GetFirmwareUpdateProtocols(Address targetGnpAddress)
    {
      return this.SendGnpReadPacket(targetGnpAddress, IDENTSubcommand.FWU_PROTOCOL).GetBytes().Select(id => (FirmwareUpdateProtocolId)id).ToList();
    }

    /// <summary>
    /// Sends a read request for the subcommand and returns the answer without the echoed
    /// subcommand.
    /// </summary>
    public PacketData SendGnpReadPacket(Address targetGnpAddress, Subcommand subcommand)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      return this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(GnpPacket.CreateReadPacket(subcommand, targetGnpAddress)).Data;
    }

    /// <summary>
    /// Sends a command for the subcommand and waits for the device to acknowledge it.
    /// </summary>
    public void SendGnpWritePacket(Address targetGnpAddress, Subcommand subcommand)
    {
      if (!this.HasGnProtocolSupport)
      {
        throw new InvalidOperationException("GN protocol not supported");
      }

      this.GnProtocolHandler.SendGnProtocolPacketAndWaitForResponse(GnpPacket.CreateWritePacket(subcommand, targetGnpAddress));
    }

    /// <summary>
    /// Raised when GNP event packets are received.
    /// </summary>
    public event System.EventHandler<GnpInputEventArgs> GnpEventDataReceived;

    /// <summary>
    /// Removal is never reported; handlers attached here are discarded.
    /// </summary>
    public event EventHandler DeviceRemoved
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Handle GNP event packets received from the device.
    /// </summary>
    private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs gnProtocolPacketInputEventArgs)
    {
      // The handler runs on whichever thread the protocol layer raises the event on. The payload
      // array is handed over as is.
      if (this.GnpEventDataReceived != null)
      {
        GnpInputEventArgs eventArgs = new GnpInputEventArgs()
                                  {
                                    Command = gnProtocolPacketInputEventArgs.Packet.Command,
                                    Data = gnProtocolPacketInputEventArgs.Packet.Data
                                  };
        
        this.GnpEventDataReceived(this, eventArgs);
      }
    }

    /// <summary>
    /// Print Name.
    /// </summary>
    public override string ToString()
    {
      return this.Name;
    }

    /// <summary>
    /// Equals - two instances are equal when they wrap the same HID device.
    /// </summary>
    /// <param name="obj">Object to examine.</param>
    /// <returns>True if objects are equal.</returns>
    public override bool Equals(object obj)
    {
      // Equality and the hash code both come from HidDevice, so after Dispose sets it to null,
      // both throw.
      FwuDevice other = obj as FwuDevice;
      if (other != null)
      {
        return this.HidDevice.Equals(other.HidDevice);
      }

      return false;
    }

    /// <summary>
    /// GetHashCode.
    /// </summary>
    public override int GetHashCode()
    {
      return this.HidDevice.GetHashCode();
    }

    /// <summary>
    /// Dispose -  Release resources
    /// </summary>
    public void Dispose()
    {
      // The handler is disposed before the HID device it wraps. Calling Dispose a second time does
      // nothing.
      if (this.GnProtocolHandler != null)
      {
        this.GnProtocolHandler.GnProtocolEventPacketReceived -= this.OnGnProtocolEventPacketReceived;
        this.GnProtocolHandler.Dispose();
        this.GnProtocolHandler = null;
      }

      if (this.HidDevice != null)
      {
        this.HidDevice.Dispose();
        this.HidDevice = null;
      }
    }
  }
}
