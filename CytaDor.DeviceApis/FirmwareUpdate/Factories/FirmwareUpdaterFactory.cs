using System;
using System.Diagnostics;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
	/// <summary>
	/// Use this class to create firmware updater instances.
	/// </summary>
	public class FirmwareUpdaterFactory : IFirmwareUpdaterFactory
	{
		private readonly ILogger logger;
		private readonly IUsbDeviceScannerFactory scannerFactory;

		/// <summary>
		/// The logger and the scanner factory go to the updaters that open the device themselves.
		/// </summary>
		public FirmwareUpdaterFactory(ILogger logger, IUsbDeviceScannerFactory scannerFactory)
		{
			this.logger = logger;
			this.scannerFactory = scannerFactory;
		}

		const int GNP_IDENT_CMD = 0x02;

		const int GNP_IDENT_GET_DFU_PID = 0x13;
		const int GNP_IDENT_FWU_PROTOCOL = 0x14;
        
        public enum ReturnCode
        {
            Success,
            UnsupportedWirelessAdapter,
            TargetDeviceNotConnected,
            TargetDeviceDoesNotSupportOtaFwu,
            TargetDeviceDoesNotMatchProductId,
            UnexpectedException,
            NO_ERROR = Success,
            PIDMISMATCH = TargetDeviceDoesNotMatchProductId,
            OTA_FWU_NOT_SUPPORTED = TargetDeviceDoesNotSupportOtaFwu,
            DEVICE_NOT_FOUND_IN_RECORD = TargetDeviceNotConnected
        }
		/// <summary>
		/// Returns a firmware updater instance for the specified device.
		/// </summary>
		/// <param name="targetDevice">The device that is to be updated.</param>
		/// <param name="firmwareFilename">The firmware file that will be loaded into the target device.</param>
		/// <returns>Firmware updater instance</returns>
		public IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename)
		{
			return GetFirmwareUpdater(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId);
		}

		/// <summary>
		/// Returns a firmware updater instance for the specified device, by the given protocol.
		/// </summary>
		public IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId)
		{
			IFirmwareUpdater firmwareUpdater = null;

			if (targetDevice == null)
				throw new ArgumentNullException("targetDevice");

			if (firmwareFilename == null)
				throw new ArgumentNullException("firmwareFilename");

			try
			{
				// For protocol 0x04, building the updater also reads its precondition, so the
				// device is queried before the factory returns.
				switch (protocolId)
				{
					case FirmwareUpdateProtocolId.Dranebex:
						firmwareUpdater = new DranebexFirmwareUpdater(targetDevice, firmwareFilename);
						break;
					case FirmwareUpdateProtocolId.Sitel:
						{
							firmwareUpdater = new SitelFirmwareUpdater(targetDevice, firmwareFilename);

							// Change SkipSubtargetUpdateIfUpToDate to true before checking preconditions.
							// We will restore this property before actually conducting the update.
							var originalSkipSubtargetUpdate = firmwareUpdater.SkipSubtargetUpdateIfUpToDate;
							// The precondition must be evaluated with subtarget skipping forced
							// on, so the check reflects the main application code alone; the
							// caller's setting is put back right after, before the updater is
							// returned.
							firmwareUpdater.SkipSubtargetUpdateIfUpToDate = true;

							// To determine whether we should update just the main target or if we should update the bootloader
							// as well we always check the precondition first
							var precondStatus = firmwareUpdater.PreconditionStatus;

							// Restore the SkipSubtargetUpdateIfUpToDate option before proceeding with the update
							firmwareUpdater.SkipSubtargetUpdateIfUpToDate = originalSkipSubtargetUpdate;

							// Is the main application code update in PreconditionStatus.UpdateIsNeeded or PreconditionStatus.WillNotUpdateAsRequested?
							if (precondStatus == PreconditionStatusCode.UpdateIsNeeded
								|| precondStatus == PreconditionStatusCode.WillNotUpdateAsRequested)
							{
								// A null threshold means the build vector requests no bootloader
								// update, so the plain Sitel updater is kept.
								if (firmwareUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion != null)
								{
									// If the device frimware version that is connected to is below the device bootloader update threshold version, 
									// and a subtarget bootloader file is included in the build zip, 
									// we will update both the bootloader and the main application code.
									if (firmwareUpdater.DeviceFirmwareVersion < firmwareUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion)
									{
										// Both an Esuite update file and a bootloader binary must
										// be in the build; if either is missing, only the main
										// application is updated.
										if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.EsuiteUpdateFile))
										{
											if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.BootloaderBinaryFile))
											{
												// The first updater is disposed before it is
												// replaced, since only the combined bootloader and
												// firmware updater is returned to the caller.
												firmwareUpdater.Dispose();

												firmwareUpdater = new SitelBootloaderAndFirmwareUpdater(targetDevice, firmwareFilename);
											}
										}
									}
								}
							}
						}
						break;
					case FirmwareUpdateProtocolId.Conexant:
						firmwareUpdater = new ConexantFirmwareUpdater(targetDevice, firmwareFilename);
						break;
					case FirmwareUpdateProtocolId.CphAdvance:
						firmwareUpdater = new CphAdvanceFirmwareUpdater(targetDevice, firmwareFilename);
						break;
					case FirmwareUpdateProtocolId.DranebexUsbOta:
						// As UsbUpdatableDevice asks it: null when the device refuses.
						firmwareUpdater = GetUsbOverTheAirFirmwareUpdater(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateModeProductId.Value, out _);
						break;
				    case FirmwareUpdateProtocolId.Qualcomm:
				        firmwareUpdater = new QualcommHidFirmwareUpdater(targetDevice, firmwareFilename, logger, scannerFactory);
				        break;
                    case FirmwareUpdateProtocolId.MxUvc:
                        firmwareUpdater = new MxUvcFirmwareUpdater(targetDevice, firmwareFilename);
                        break;
					default:
						throw new NotImplementedException();
				}
			}
			catch (Exception e)
			{
				// Only the message is traced; the rethrow keeps the original exception and stack
				// for the caller. An updater already made is released first.
				Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
				firmwareUpdater?.Dispose();
				throw;
			}

			return firmwareUpdater;
		}

        /// <summary>
        /// Returns null with rc set when the target cannot be updated over the air. It queries the
        /// target through the adapter first for its FWU protocol list and then for its DFU product
        /// id, which must equal targetProductId. Null arguments throw instead of setting rc, and rc
        /// is Success only when an updater is returned.
        /// </summary>
        public IFirmwareUpdater GetOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename, IOtaDevice targetDevice, out ReturnCode rc)
        {
            return GetOverTheAirFirmwareUpdater(usbToWirelessAdapterDevice, firmwareFilename, targetDevice.FirmwareUpdateModeProductId.Value, targetDevice, out rc);
        }

        /// <summary>
        /// Over the air only the Dranebex OTA protocol (0x07) is known; null when the target
        /// cannot be updated over the air.
        /// </summary>
        public IFirmwareUpdater GetOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId)
        {
            if (protocolId != FirmwareUpdateProtocolId.DranebexUsbOta)
                throw new NotImplementedException();

            return GetOverTheAirFirmwareUpdater(usbToWirelessAdapterDevice, firmwareFilename, targetDevice, out _);
        }

        public IFirmwareUpdater GetOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename, int targetProductId,
            IOtaDevice targetDevice, out ReturnCode rc)
        {
            rc = ReturnCode.Success;

            if (usbToWirelessAdapterDevice == null)
                throw new ArgumentNullException("usbToWirelessAdapterDevice");

            if (String.IsNullOrEmpty(firmwareFilename))
                throw new ArgumentException("firmwareFilename is invalid");

            try
            {
                // Check if the dongle device is connected
                var data = usbToWirelessAdapterDevice.SendGnpReadPacket(
                    targetDevice.TargetGnpAddress, // To the dongle
                        GNP_IDENT_CMD,            // GNP Generic Identifier
                        new byte[] { GNP_IDENT_FWU_PROTOCOL }); // Identifier to send to the device

                // The first byte that gets sent back is the original command (0x14), so skip it
                if (data.Length < 2 || data[0] != GNP_IDENT_FWU_PROTOCOL)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
                bool hasDranebexOtaFwuProtocol = false;
                
                // To ensure that this is an FWU connection, we can use any of the FWU protocol IDs
                for (int i = 1; i < data.Length; i++)
                {
                    if (data[i] == (int)FirmwareUpdateProtocolId.DranebexUsbOta)
                    {
                        hasDranebexOtaFwuProtocol = true;
                        break;
                    }
                }

                if (!hasDranebexOtaFwuProtocol)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure of the first query, including a null reply, is treated as the target
                // not being connected.
                rc = ReturnCode.TargetDeviceNotConnected;
                Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
                return null;
            }

            try
            {
                // Check the target device PID
                var data = usbToWirelessAdapterDevice.SendGnpReadPacket(
                    targetDevice.TargetGnpAddress,
                        GNP_IDENT_CMD,
                        new byte[] { GNP_IDENT_GET_DFU_PID });

                // Reads the product id as little-endian, low byte first; for example bytes 0x6E,
                // 0x09 give 0x6E + 0x100 * 0x09 = 0x096E. No length check is made here, so a reply
                // shorter than three bytes throws and is reported as UnexpectedException rather
                // than a mismatch.
                if (data[1] + 0x100 * data[2] != targetProductId)
                {
                    rc = ReturnCode.TargetDeviceDoesNotMatchProductId;
                    return null;
                }
            }
            catch (Exception e)
            {
                rc = ReturnCode.UnexpectedException;
                Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
                return null;
            }

            return new DranebexOtaFirmwareUpdater(
                    usbToWirelessAdapterDevice,
                    firmwareFilename,
                    targetDevice);
        }

        /// <summary>
        /// Does the same checks as the adapter variant, but sends both queries straight to the
        /// device's own primary GNP address.
        /// </summary>
        public IFirmwareUpdater GetUsbOverTheAirFirmwareUpdater(
            IDevice device,
            string firmwareFilename, int targetProductId, out ReturnCode rc)
        {
            rc = ReturnCode.Success;

            if (device == null)
                throw new ArgumentNullException("device");

            if (String.IsNullOrEmpty(firmwareFilename))
                throw new ArgumentException("firmwareFilename is invalid");

            try
            {
                var data = device.SendGnpReadPacket(
                (int)device.PrimaryGnpAddress,    // To this usb device
                GNP_IDENT_CMD,               // GNP Generic Identifier
                new byte[] { GNP_IDENT_FWU_PROTOCOL }); // Identifier to send to the device

                // The first byte that gets sent back is the original command (0x14), so skip it
                if (data.Length < 2 || data[0] != GNP_IDENT_FWU_PROTOCOL)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
                bool hasDranebexOtaFwuProtocol = false;

                // To ensure that this is an FWU connection, we can use any of the FWU protocol IDs
                for (int i = 1; i < data.Length; i++)
                {
                    if (data[i] == (int)FirmwareUpdateProtocolId.DranebexUsbOta)
                    {
                        hasDranebexOtaFwuProtocol = true;
                        break;
                    }
                }

                if (!hasDranebexOtaFwuProtocol)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
            }
            catch (Exception e)
            {
                rc = ReturnCode.TargetDeviceNotConnected;
                Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
                return null;
            }

            try
            {
                // Check the target device PID
                var data = device.SendGnpReadPacket(
                        (int)device.PrimaryGnpAddress,    // To this usb device
                        GNP_IDENT_CMD,               // GNP Generic Identifier
                        new byte[] { GNP_IDENT_GET_DFU_PID }); // Identifier to send to the device

                // The product id is little-endian, so data[1] is the low byte and data[2] the high
                // byte. A reply shorter than three bytes throws inside this try and comes back as
                // UnexpectedException.
                if (data[1] + 0x100 * data[2] != targetProductId)
                {
                    rc = ReturnCode.TargetDeviceDoesNotMatchProductId;
                    return null;
                }
            }
            catch (Exception e)
            {
                rc = ReturnCode.UnexpectedException;
                Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
                return null;
            }

            return new DranebexUsbOtaFirmwareUpdater(
                    device,
                    firmwareFilename,
                    targetProductId,
                    device.PrimaryGnpAddress);
        }

        /// <summary>
        /// The target itself is not queried here; only the adapter's update-mode product id is
        /// checked.
        /// </summary>
        public IFirmwareUpdater GetBluetoothLeOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename, byte[] btAddress, int connectionFlags,
            out ReturnCode rc)
        {
            rc = ReturnCode.Success;

            if (usbToWirelessAdapterDevice == null)
                throw new System.ArgumentNullException("usbToWirelessAdapterDevice");

            if (String.IsNullOrEmpty(firmwareFilename))
                throw new System.ArgumentException("firmwareFilename is missing");

            // We don't know if the target supports FWU via BLE, but here
            // we make sure that we are connected to a USB device that is
            // powered by DRANEBEX192x.  If not, we can't use BLE updating
            if (usbToWirelessAdapterDevice.FirmwareUpdateModeProductId.Value != 0x096E)
            {
                rc = ReturnCode.UnsupportedWirelessAdapter;
                return null;
            }

            return new DranebexBleOtaFirmwareUpdater(
                    usbToWirelessAdapterDevice,
                    firmwareFilename,
                    btAddress,
                    0,
                    connectionFlags);
        }

		/// <summary>
		/// Returns a firmware updater instance for the specified device.
		/// </summary>
		/// <param name="targetDevice">The device that is to be updated.</param>
		/// <param name="firmwareFilename">The firmware file that will be loaded into the target device.</param>
		/// <returns>Firmware updater instance</returns>
		public IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename)
		{
			return GetFirmwareUpdater(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId);
		}

		/// <summary>
		/// Returns a firmware updater instance for the specified device, by the given protocol.
		/// </summary>
		public IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId protocolId)
		{
			IFirmwareUpdater firmwareUpdater = null;

			if (targetDevice == null)
				throw new ArgumentNullException("targetDevice");

			if (firmwareFilename == null)
				throw new ArgumentNullException("firmwareFilename");

			try
			{
				switch (protocolId)
				{
					case FirmwareUpdateProtocolId.Dranebex: // DRANEBEX Recovery
						firmwareUpdater = new DranebexFirmwareUpdater(targetDevice, firmwareFilename);
						break;
					case FirmwareUpdateProtocolId.Sitel:
						{
							firmwareUpdater = new SitelFirmwareUpdater(targetDevice, firmwareFilename);

							// To determine whether we should update just the main target or if we should update the bootloader
							// as well we always check the precondition first

							if (firmwareUpdater.PreconditionStatus == PreconditionStatusCode.UpdateIsNeeded)
							{
                                // For a recoverable device, a non-zero BootloaderLoaderPid takes
                                // the place of the version threshold check, and only
                                // UpdateIsNeeded, not WillNotUpdateAsRequested, leads to the
                                // combined updater.
                                if (firmwareUpdater.BuildVectorInfo.BootloaderLoaderPid != 0)
                                {
                                    if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.EsuiteUpdateFile))
                                    {
                                        if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == FwBuildVectorReader.FirmwareBuildVector.ContentID.BootloaderBinaryFile))
                                        {
                                            firmwareUpdater.Dispose();

                                            firmwareUpdater = new SitelBootloaderAndFirmwareUpdater(targetDevice, firmwareFilename);
                                        }
                                    }
                                }
							}
						}
						break;
					case FirmwareUpdateProtocolId.Conexant:
						firmwareUpdater = new ConexantFirmwareUpdater(targetDevice, firmwareFilename);
						break;
					case FirmwareUpdateProtocolId.CphAdvance:
						firmwareUpdater = new CphAdvanceFirmwareUpdater(targetDevice, firmwareFilename);
						break;
                    case FirmwareUpdateProtocolId.Qualcomm:
                        firmwareUpdater = new QualcommHidFirmwareUpdater(targetDevice, firmwareFilename, logger, scannerFactory);
                        break;
                    default:
						throw new NotImplementedException();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
				firmwareUpdater?.Dispose();
				throw;
			}

			return firmwareUpdater;
		}

		
        /// <summary>
        /// Only protocols 0x01 and 0x06 accept a dfuModeAction; any other id throws
        /// NotImplementedException.
        /// </summary>
        internal IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename, Action dfuModeAction)
		{
			IFirmwareUpdater firmwareUpdater = null;

			if (targetDevice == null)
				throw new ArgumentNullException("targetDevice");

			if (firmwareFilename == null)
				throw new ArgumentNullException("firmwareFilename");

			try
			{
				switch (targetDevice.FirmwareUpdateProtocolId)
				{
					case FirmwareUpdateProtocolId.Dranebex:
                        firmwareUpdater = new DranebexFirmwareUpdater(targetDevice, firmwareFilename, dfuModeAction);
						break;
					case FirmwareUpdateProtocolId.CphAdvance:
						firmwareUpdater = new CphAdvanceFirmwareUpdater(targetDevice, firmwareFilename, dfuModeAction);
						break;
					default:
						throw new NotImplementedException();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Failed to create a firmware updater - exception: " + e.Message);
				throw;
			}

			return firmwareUpdater;
		}
	}
}
