/*
 * Presents an attached device in normal mode to the firmware update code. It gives settings that
 * say how an update must run, plus queries and raw packets over its GN protocol connection. Most
 * queries take the GN protocol address of the unit to ask, so one attached device can answer for a
 * paired unit such as a headset. Incoming event packets and removal of the device reach callers as
 * events. The caller owns the instance and disposes it when done.
 */
using System;
using System.Collections.Generic;
using CytaDor.DeviceApis.GnProtocol;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// An attached device in normal mode as the firmware update code sees it: its catalogue data
    /// and its GN protocol queries.
    /// </summary>
    public interface IDevice : IDisposable
    {
        string Name { get; }

        /// <summary>
        /// These ids are for normal mode; the FirmwareUpdateMode pair holds the ids the device
        /// shows in firmware update mode.
        /// </summary>
        VendorId NormalModeVendorId { get; }

        ProductId NormalModeProductId { get; }

        VendorId FirmwareUpdateModeVendorId { get; }

        ProductId FirmwareUpdateModeProductId { get; }

        FirmwareVersion FirmwareVersion { get; }

        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        /// <summary>
        /// Further protocols the catalogue allows for this device.
        /// </summary>
        IReadOnlyCollection<FirmwareUpdateProtocolId> AlternativeFirmwareUpdateProtocolIds { get; }

        /// <summary>
        /// The device's own address in typed form. The query methods below take either an Address
        /// or a plain int for the unit to ask.
        /// </summary>
        Address PrimaryGnpAddress { get; }

        DeviceInstanceId DeviceInstanceId { get; }

        bool HasGnProtocolSupport { get; }

        bool HasGnpAddress2 { get; }

        bool HasDockableHeadset { get; }

        bool SupportsLanguagePackRegion { get; }

        bool SupportsTunePackRegion { get; }

        bool SupportsLanguageCode { get; }

        bool IsSelfPowered { get; }

        bool AllowFirmwareDowngrade { get; }

        bool CanBeRecoveredFromFailedUpdate { get; }

        bool MustBePowerCycledAfterFirmwareUpdate { get; }

        bool MustBeDockedInCradleAfterFirmwareUpdate { get; }

        int FirmwareUpdateDurationInSeconds { get; }

        bool IsBusy();

        bool IsCameraBusy();

        SerialNumber GetSerialNumber(int targetGnpAddress);

        FirmwareVersion GetFirmwareVersion(int targetGnpAddress);

        Version GetGraphicsFirmwareVersion(int targetGnpAddress);

        Version GetLanguagePackFirmwareVersion(int targetGnpAddress);

        Version GetTunePackFirmwareVersion(int targetGnpAddress);

        int GetLanguagePackRegion(int targetGnpAddress);

        int GetTunePackRegion(int targetGnpAddress);

        int GetLanguageCode(int targetGnpAddress);

        /// <summary>
        /// Both values come back through out parameters for the unit at the given address.
        /// </summary>
        void GetDeviceType(out int majorType, out int identifier, int targetGnpAddress);

        bool IsHeadsetDocked();

        /// <summary>
        /// Gives the product id as a plain int, unlike the ProductId-typed properties.
        /// </summary>
        int GetDfuPid(Address targetGnpAddress);

        IEnumerable<FirmwareUpdateProtocolId> GetFirmwareUpdateProtocols(Address targetGnpAddress);

        void EnterFwUpdateMode();

        /// <summary>
        /// There are two packet forms. Address with a Subcommand returns parsed PacketData. The int
        /// overloads send a raw command number with data bytes, such as GnpProp.Reset with a
        /// ResetType byte.
        /// </summary>
        PacketData SendGnpReadPacket(Address targetGnpAddress, Subcommand subcommand);

        void SendGnpWritePacket(Address targetGnpAddress, Subcommand subcommand);

        byte[] SendGnpReadPacket(int targetGnpAddress, int command, byte[] data);

        void SendGnpWritePacket(int targetGnpAddress, int command, byte[] data);

        void SendGnpEventPacket(int targetGnpAddress, int command, byte[] data);

        /// <summary>
        /// Raised for event packets the device sends, with their command and data.
        /// </summary>
        event EventHandler<GnpInputEventArgs> GnpEventDataReceived;

        event EventHandler DeviceRemoved;
    }
}
