namespace FirmwareUpdateApi
{
  using System;
  using System.Text;
  using GnProtocolOverUsbHid;
  using GnProtocol;
  using System.Linq;
  using UsbDeviceInfo;

  /// <summary>
  /// Wraps one USB HID device; GN protocol calls only work when the device reports GN protocol
  /// support, otherwise they throw InvalidOperationException.
  /// </summary>
  public class FwuDevice : IDevice, IDisposable
  {
    public GnProtocol.IGnProtocol GnProtocolHandler { get; private set; }

    public UsbHidDeviceInterface.IUsbHidDevice HidDevice { get; private set; }

    public int NormalModeVendorId { get; private set; }

    public int NormalModeProductId { get; private set; }

    public int FirmwareUpdateModeVendorId { get; set; }

    public int FirmwareUpdateModeProductId { get; set; }

    public string Name { get; private set; }

    public Version FirmwareVersion { get; private set; }

    public int FirmwareUpdateProtocolId { get; set; }

    public int PrimaryGnpAddress { get; set; }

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
    /// <param name="hidDeviceInfo">UsbHidDeviceInfo instance with information about device to connect to.</param>
    /// <param name="gnpAddress">The GNP address of the device (default = 1).</param>
    public FwuDevice(UsbHidDeviceInfo hidDeviceInfo, int gnpAddress = 1)
    {
      // The HID device is opened first because every other property below is read from it.
      this.HidDevice = new UsbHidDevice.UsbHidDevice(hidDeviceInfo);

      this.NormalModeVendorId = this.HidDevice.VendorId;
      this.NormalModeProductId = this.HidDevice.ProductId;

      this.Name = this.HidDevice.Name;
      this.FirmwareVersion = this.HidDevice.FirmwareVersion;
      this.PrimaryGnpAddress = gnpAddress;
      this.HasGnProtocolSupport = this.HidDevice.HasGnProtocolSupport;

      // Both flags default to true so a catalogue entry without these elements still permits
      // downgrade and recovery.
      this.AllowFirmwareDowngrade = true;
      this.CanBeRecoveredFromFailedUpdate = true;

      // Without GN protocol support no handler is created, so FirmwareVersion keeps the value
      // reported by the HID layer.
      if (this.HasGnProtocolSupport)
      {
        this.GnProtocolHandler = new GnProtocolOverUsbHid.GnProtocolOverUsbHid(this.HidDevice);
        // The subscription is removed again in Dispose; keep the two in step or the handler keeps
        // this instance alive.
        this.GnProtocolHandler.GnProtocolEventPacketReceived += this.OnGnProtocolEventPacketReceived;

        // Read some basic information from the device:
        this.FirmwareVersion = this.GetFirmwareVersion(this.PrimaryGnpAddress);
      }
    }

    #endregion

    /// <summary>
    /// Send "Get Serial Number" message to device.
    /// </summary>
    /// <param name="targetGnpAddress">The GNP address of the targeted device.</param>
    /// <returns>The device serial number string.</returns>
    public string GetSerialNumber(int targetGnpAddress)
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
      // Data[1] is the string length; the string starts at offset 2, and Data[pos + 1] is its last
      // byte. For example, with Data[1] = 5, the bytes are 2..6 and byte 6 is checked for a zero
      // terminator.
      int pos = responsePacket.Data[1];
      int zeroTerminatorLength = (responsePacket.Data[pos + 1] == 0) ? 1 : 0;
      // A trailing zero is dropped from the count, so "ABCD\0" with length 5 yields "ABCD".
      return Encoding.ASCII.GetString(responsePacket.Data, 2, responsePacket.Data[1] - zeroTerminatorLength);
    }

    /// <summary>
    /// Send "Get Firmware Version" message to device.
    /// </summary>
    /// <param name="targetGnpAddress">The GNP address of the targeted device.</param>
    /// <returns>The device firmware version.</returns>
    public Version GetFirmwareVersion(int targetGnpAddress)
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
      return new Version(GnpDataSerializer.DeserializeAsciiString(responsePacket.Data, 1, true));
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
        Command = 0x02,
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
        Command = 0x02,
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
        Command = 0x02,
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
            Command = 7,                                              // start fw update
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
            Command = 7,                                              // start fw update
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
        Command = 0x0D,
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
        Command = 0x02,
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
        Command = 0x02,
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
        Command = 0x02,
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
        GnpInputEventArgs tmp = new GnpInputEventArgs()
                                  {
                                    Command = gnProtocolPacketInputEventArgs.Packet.Command,
                                    Data = gnProtocolPacketInputEventArgs.Packet.Data
                                  };
        
        this.GnpEventDataReceived(this, tmp);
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
