using System;
using System.IO;
using CydaZo.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydaZo.Tests
{
    /// <summary>
    /// Runs the program's start with the given arguments and keeps what it printed; the user data
    /// folder is a fresh temporary one.
    /// </summary>
    public sealed class CydaZoRun
    {
        static CydaZoRun()
        {
            AppSettings.UserDataPath = Path.Combine(Path.GetTempPath(), "cydazo-tests-" + Guid.NewGuid().ToString("N"));
        }

        public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        public static CydaZoRun Start(params string[] args)
        {
            var output = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(output);
            try
            {
                return new CydaZoRun { ExitCode = Program.Main(args), Output = output.ToString() };
            }
            finally
            {
                Console.SetOut(original);
            }
        }
    }
}
