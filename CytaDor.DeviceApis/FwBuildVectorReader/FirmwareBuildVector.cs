using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    /// <summary>
    /// The manifest of a firmware package: its version, the products it is for and its files.
    /// </summary>
    public class FirmwareBuildVector
    {
        /// <summary>
        /// What a file of the package holds.
        /// </summary>
        public enum ContentID
        {
            Firmware,
            FirmwareApp,
            UpdateApplication,
            Graphics,
            Language,
            LanguagePack,
            TunePack,
            XmagFirmware,
            EsuiteUpdateFile,
            BootloaderBinaryFile,
            BootloaderLoaderHexFile,
            BootloaderHexFile
        }

        /// <summary>
        /// Which part of the device a file is for.
        /// </summary>
        public enum TargetID
        {
            Base,
            Headset,
            HandsetLeft,
            SenseiQFlash
        }

        /// <summary>
        /// The lowest updater version that may install the package; null when the package sets
        /// none.
        /// </summary>
        public Version MinFwuAppVersionWindows { get; set; }

        public Version MainVersion { get; set; }

        /// <summary>
        /// The product ids, in firmware update mode, of the devices the package is for.
        /// </summary>
        public List<int> TargetUsbProductIds { get; set; } = new List<int>();

        public int? MaxPreloadCount { get; set; }

        /// <summary>
        /// Devices below this version get the bootloader too; null when the package asks for no
        /// bootloader update.
        /// </summary>
        public Version BootloaderUpdateThresholdVersion { get; set; }

        public int? BootloaderLoaderPid { get; set; }

        public List<FirmwareFileInfo> FirmwareFiles { get; set; } = new List<FirmwareFileInfo>();

        public bool HasLanguageSpecificFirmwareFiles => FirmwareFiles.Any(file => file.LanguageId.HasValue);

        public bool IsUsbPidSupported(int productId) => TargetUsbProductIds.Contains(productId);

        /// <summary>
        /// One file of the package; Filename is its full path once the package is unpacked.
        /// </summary>
        public class FirmwareFileInfo
        {
            public string Filename { get; set; }

            public ContentID ContentId { get; set; }

            public TargetID TargetId { get; set; }

            public string TargetName { get; set; }

            public string SubtargetName { get; set; }

            public Version Version { get; set; }

            public int? LanguageId { get; set; }

            public int? RegionId { get; set; }

            public int? Partition { get; set; }

            public int? SitelHidFwuTargetId { get; set; }

            public int? TargetGnpAddress { get; set; }

            public int? UpdateOrder { get; set; }
        }
    }
}
