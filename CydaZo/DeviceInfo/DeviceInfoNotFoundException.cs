/*
 * Exception for a file that cannot be found; its message names that file.
 */
using System;

namespace CydaZo.DeviceInfo
{
    public class DeviceInfoNotFoundException : Exception
    {
        public DeviceInfoNotFoundException(string filename)
            : base(String.Concat("Unable to find file ", filename))
        {
        }
    }
}
