using System;
using System.Runtime.InteropServices;

namespace CydaZo.Helpers
{
    public class EnvironmentInfo : IEnvironmentInfo
    {
        public bool IsArmProcessor 
            => IsArmProcessorArchitecture(RuntimeInformation.OSArchitecture.ToString());

        /// <summary>
        /// Case-insensitive prefix check on the architecture name (Arm, Arm64).
        /// </summary>
        private static bool IsArmProcessorArchitecture(string processorArchitecture) 
            => processorArchitecture != null && processorArchitecture.ToLower().StartsWith("arm");
    }
}
