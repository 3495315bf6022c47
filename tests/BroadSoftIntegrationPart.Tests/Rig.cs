using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SoftphoneIntegrationPartInterface;
using SoftphoneStandIn;
using TelephonyApi;

namespace BroadSoftIntegrationPart.Tests
{
    /// <summary>
    /// The part as the host loads it (MEF, Start, DeviceAdded, focus), the softphone stand-in on
    /// 127.0.0.1:5505 and the simulated headset. Needs the hosts entry for localhost.ucclient.net.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        private static readonly IntegrationState Connected = new IntegrationState(true, string.Empty);
        private readonly CompositionContainer container;
        private int subscriptions;

        public Rig(bool softphoneRunning = true)
        {
            Display.Ensure();
            try
            {
                Dns.GetHostAddresses("localhost.ucclient.net");
            }
            catch (SocketException)
            {
                throw new InvalidOperationException("The part's softphone name needs the hosts entry '127.0.0.1 localhost.ucclient.net'.");
            }
            Softphone = new SoftphoneServer();
            try
            {
                if (softphoneRunning) Softphone.Start();
                container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "BroadSoftIntegration_Part.dll"));
                Part = container.GetExportedValue<ISoftphoneIntegrationPart>();
                Part.Start();
                Part.DeviceAdded(new List<string> { HeadsetConsole.DevicePath });
                Part.SoftphoneInFocus = Part.Id;
                Headset = SimulatedHeadset.Current;
                Assert(() => Headset.HasButtonListeners, "headset handlers");
                // A first connect that fails is retried by the part after 10 s.
                if (softphoneRunning) WaitConnected(15000);
            }
            catch
            {
                // Stops what was started, so the port and the part do not fail the tests after this one.
                Dispose();
                throw;
            }
        }

        public SoftphoneServer Softphone { get; }
        public ISoftphoneIntegrationPart Part { get; }
        public SimulatedHeadset Headset { get; set; }

        public bool IsConnected => Connected.Equals(Part.CurrentIntegrationState);

        /// <summary>
        /// Waits for a new connection: connected, and one subscription more than the connections
        /// before left in the softphone's command list.
        /// </summary>
        public void WaitConnected(int ms)
        {
            var before = subscriptions;
            Assert(() => IsConnected && Subscriptions() > before, "connected", ms);
            subscriptions = Subscriptions();
            Settle();
        }

        /// <summary>An incoming call rings the headset.</summary>
        public SoftphoneCall Ring(string address)
        {
            var call = Softphone.IncomingCall(address);
            Assert(() => Headset.IsRinging, "ringing");
            Settle();
            return call;
        }

        /// <summary>An incoming call answered from the headset.</summary>
        public SoftphoneCall InCall(string address)
        {
            var call = Ring(address);
            Headset.Press(ButtonId.hookSwitch, true);
            Assert(() => call.State == "open" && Headset.IsOffHook && !Headset.IsRinging, "call answered");
            Settle();
            return call;
        }

        /// <summary>The headset is back at rest: no call shown, lock released.</summary>
        public void AssertIdle()
        {
            Assert(() => !Headset.IsOffHook && !Headset.IsRinging && !Headset.IsOnHold && !Headset.IsLocked && !Softphone.Calls.Any(), "idle");
        }

        public static void Assert(Func<bool> condition, string what, int ms = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms) throw new TimeoutException("waited for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The part shows a step on the headset a moment before it has recorded it, and the
        /// softphone logs a command before it has run it; the next press waits that moment, as a
        /// person's would.
        /// </summary>
        private static void Settle()
        {
            Thread.Sleep(300);
        }

        public void Dispose()
        {
            Part?.Stop();
            container?.Dispose();
            Softphone.Stop();
        }

        private int Subscriptions()
        {
            return Softphone.Commands.Count(c => c == "SubscribeEvents&events=Calls");
        }

        /// <summary>
        /// The part runs a Windows Forms message loop, which under Mono needs an X display: without
        /// DISPLAY an Xvfb is started for the test run.
        /// </summary>
        private static class Display
        {
            private static Process xvfb;

            public static void Ensure()
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
                // Xvfb picks a free display and writes its number once it takes clients; it ends 5 s
                // after its last client leaves (with no delay it ends at the part's first probe).
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -terminate 5") { UseShellExecute = false, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
                AppDomain.CurrentDomain.ProcessExit += (s, e) => xvfb.Kill();
            }
        }
    }
}
