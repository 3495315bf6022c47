// Stand-in for the softphone: its console, on which the far end's and the user's actions are typed.
using System;

namespace SoftphoneStandIn
{
    /// <summary>
    /// Commands, one a line:
    ///   call ADDRESS     an incoming call from ADDRESS rings
    ///   hangup           the far end of the current call hangs up
    ///   dial ADDRESS     the user starts a call in the softphone's window
    ///   mute | unmute    the user mutes or unmutes in the softphone
    ///   signout          the user signs out
    ///   calls            list the softphone's calls
    ///   stop | start     the softphone quits / comes back
    ///   quit             end (end of input does the same)
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var server = new SoftphoneServer();
            server.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var arg = words.Length > 1 ? words[1] : null;
                if (words[0] == "quit") break;
                try
                {
                    switch (words[0])
                    {
                        case "call": server.IncomingCall(arg ?? "sip:+4512345678@example.net"); break;
                        case "hangup": server.FarEndHangsUp(); break;
                        case "dial": server.OutgoingCall(arg ?? "5550100"); break;
                        case "mute": server.Mute(true); break;
                        case "unmute": server.Mute(false); break;
                        case "signout": server.SignOut(); break;
                        case "calls": server.Calls.ForEach(c => Console.WriteLine("[softphone] " + c)); break;
                        case "stop": server.Stop(); break;
                        case "start": server.Start(); break;
                        default: Console.WriteLine("[softphone] unknown command: " + words[0]); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[softphone] " + ex.Message);
                }
            }
            server.Stop();
        }
    }
}
