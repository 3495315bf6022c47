using System.IO;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// File system chores of the updaters.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Deletes the folder with everything in it; read-only files too.
        /// </summary>
        public static void DeleteFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(folder, true);
        }
    }
}
