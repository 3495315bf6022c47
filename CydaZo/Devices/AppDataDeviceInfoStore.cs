/*
 * Stores copies of firmware-update info XML files in the AppSettings.FirmwareUpdateInfoPath folder
 * for later loading. Adding a file picks a day-stamped, numbered name so no stored copy is
 * overwritten. Listing and clearing see only *.xml files, and both treat a missing folder as
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CydaZo.Configuration;

namespace CydaZo.Devices
{
    class AppDataDeviceInfoStore : IDeviceInfoStore
    {
        readonly AppSettings appSettings;

        public AppDataDeviceInfoStore(AppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public IEnumerable<string> GetDeviceFwuInfoFiles()
        {
            // A missing folder means nothing has been stored yet, so an empty sequence is returned
            // instead of letting EnumerateFiles throw.
            if (!Directory.Exists(this.appSettings.FirmwareUpdateInfoPath))
            {
                return Enumerable.Empty<string>();
            }

            return Directory.EnumerateFiles(this.appSettings.FirmwareUpdateInfoPath, "*.xml");
        }

        public void AddDeviceFwuInfoFile(string deviceInfoPath)
        {
            var fileName = Path.GetFileName(deviceInfoPath);

            var currentDay = DateTime.Now.ToString("yyyy-MM-dd");

            // Names are tried as '<day>.1 name', then '<day>.2 name' and so on; for info.xml with
            // one copy already stored that day, the loop settles on '<day>.2 info.xml'.
            var i = 1;
            string newFileInStore;
            do
            {
                var fileNameWithDay = $"{currentDay}.{i} {fileName}";
                newFileInStore = Path.Combine(this.appSettings.FirmwareUpdateInfoPath, fileNameWithDay);
                i++;
            } 
            while (File.Exists(newFileInStore));

            // The folder is created only after the name is picked; File.Exists is false for any
            // path in a missing folder, so the first numbered name is chosen in that case.
            if (!Directory.Exists(this.appSettings.FirmwareUpdateInfoPath))
            {
                Directory.CreateDirectory(this.appSettings.FirmwareUpdateInfoPath);
            }

            File.Copy(deviceInfoPath, newFileInStore);
        }

        public ClearResult Clear()
        {
            if(!Directory.Exists(this.appSettings.FirmwareUpdateInfoPath))
            {
                return new ClearResult(0);
            }

            var dir = new DirectoryInfo(this.appSettings.FirmwareUpdateInfoPath);

            FileInfo[] fi = dir.GetFiles("*.xml");
            foreach (FileInfo file in fi)
            {
                file.Delete();
            }

            return new ClearResult(fi.Length);
        }
    }
}
