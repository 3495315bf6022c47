// Stand-in for the attached USB devices themselves: the data file that lists the simulated
// devices, read and rewritten by the other stand-ins in this folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Stubs.Devices
{
    /// <summary>
    /// The simulated devices, kept in the JSON file named by CYDAZO_SIMULATED_DEVICES. Without the
    /// variable no device is attached.
    /// </summary>
    public static class SimulatedDeviceList
    {
        public const string PathVariable = "CYDAZO_SIMULATED_DEVICES";

        private static readonly object Gate = new object();

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static List<SimulatedDevice> Load()
        {
            lock (Gate)
            {
                string path = Environment.GetEnvironmentVariable(PathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    return new List<SimulatedDevice>();
                }

                return JsonSerializer.Deserialize<SimulatedDeviceFile>(File.ReadAllText(path), Options).Devices ?? new List<SimulatedDevice>();
            }
        }

        /// <summary>
        /// Runs <paramref name="change"/> on the current devices and writes them back when it
        /// returns true, so a later run sees the new state.
        /// </summary>
        public static void Update(Func<List<SimulatedDevice>, bool> change)
        {
            lock (Gate)
            {
                List<SimulatedDevice> devices = Load();
                if (change(devices))
                {
                    string path = Environment.GetEnvironmentVariable(PathVariable);
                    string temporary = path + ".tmp";
                    File.WriteAllText(temporary, JsonSerializer.Serialize(new SimulatedDeviceFile { Devices = devices }, Options));
                    File.Move(temporary, path, true);
                }
            }
        }

        private class SimulatedDeviceFile
        {
            public List<SimulatedDevice> Devices { get; set; }
        }
    }
}
