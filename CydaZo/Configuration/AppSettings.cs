/*
 * Supplies the per-user data folder under local application data and the folder beneath it that
 * holds firmware update info.
 */
using System;
using System.IO;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;

namespace CydaZo.Configuration
{
    public class AppSettings : IFirmwareUpdateInfoSettings
    {

        /// <summary>
        /// DoNotVerify returns the path even when the folder does not exist yet.
        /// </summary>
        public static string UserDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Fenlario\\CydaZo");

        public string FirmwareUpdateInfoPath { get; } = Path.Combine(UserDataPath, "FirmwareUpdateInfo");
    }
}
