/*
 * Exposes the executing assembly's file version string, read again from its
 * AssemblyFileVersionAttribute on every access.
 */
using System;
using System.Reflection;

namespace CydaZo.Helpers
{
    public static class ApplicationInfo
    {
        public static string Version => ((AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute), false)).Version;
    }
}
