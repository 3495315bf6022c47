/*
 * Reports how many files a clear operation deleted; zero when the folder was missing.
 */
namespace CydaZo.Devices
{
    public class ClearResult
    {
        public int DeletedFiles { get; }

        public ClearResult(int deletedFiles)
        {
            this.DeletedFiles = deletedFiles;
        }
    }
}
