using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using SoftphoneIntegrationPartInterface;
using TelephonyApi;

namespace ExampleHost
{
    /// <summary>
    /// Does what the desktop program does for a softphone part: loads it through MEF, starts it,
    /// shows its state, tells it about the headset and gives it focus, and stops it at the end.
    /// The console input goes to the headset stand-in (HeadsetConsole), but for stop and start.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "BroadSoftIntegration_Part.dll");
            using (var container = new CompositionContainer(catalog))
            {
                var part = container.GetExportedValue<ISoftphoneIntegrationPart>();
                Console.WriteLine($"[host] loaded {part.Name} {part.Version} for {part.SoftphoneName}");
                Console.WriteLine("[host] state: " + part.CurrentIntegrationState);
                part.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "CurrentIntegrationState")
                    {
                        Console.WriteLine("[host] state: " + part.CurrentIntegrationState);
                    }
                };
                part.ExceptionFromWorkerThread += (sender, ex) => Console.WriteLine("[host] part failed: " + ex.Message);

                part.Start();
                Console.WriteLine("[host] started");

                HeadsetConsole.Plugged += paths =>
                {
                    Console.WriteLine("[host] DeviceAdded " + string.Join(", ", paths));
                    part.DeviceAdded(paths);
                };
                HeadsetConsole.Unplugged += paths =>
                {
                    Console.WriteLine("[host] DeviceRemoved " + string.Join(", ", paths));
                    part.DeviceRemoved(paths);
                };
                var headset = new List<string> { HeadsetConsole.DevicePath };
                Console.WriteLine("[host] DeviceAdded " + HeadsetConsole.DevicePath);
                part.DeviceAdded(headset);

                part.SoftphoneInFocus = part.Id;
                Console.WriteLine("[host] focus on " + part.Id);

                // "stop" and "start" stop the part and start it again, as the host does when the
                // user turns the integration off and on; every other line goes to the headset.
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    switch (line.Trim())
                    {
                        case "stop":
                            part.Stop();
                            Console.WriteLine("[host] stopped");
                            break;
                        case "start":
                            part.Start();
                            Console.WriteLine("[host] started, DeviceAdded " + HeadsetConsole.DevicePath);
                            part.DeviceAdded(headset);
                            part.SoftphoneInFocus = part.Id;
                            break;
                        default:
                            HeadsetConsole.Run(new StringReader(line));
                            break;
                    }
                }

                Console.WriteLine("[host] stopping");
                part.Stop();
                Console.WriteLine("[host] stopped");
            }
        }
    }
}
