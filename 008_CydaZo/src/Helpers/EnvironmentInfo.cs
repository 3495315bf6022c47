using System;

namespace CydaZo.Helpers
{
    public class EnvironmentInfo : IEnvironmentInfo
    {
        public bool IsArmProcessor 
            => IsArmProcessorArchitecture(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine));

        /// <summary>
        /// Case-insensitive prefix check; a missing variable means not ARM.
        /// </summary>
        private static bool IsArmProcessorArchitecture(string processorArchitecture) 
            => processorArchitecture != null && processorArchitecture.ToLower().StartsWith("arm");
    }
}
