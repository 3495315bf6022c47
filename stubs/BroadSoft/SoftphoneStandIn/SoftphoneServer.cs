// Stand-in for the softphone (its local add-in API on port 5505): POST /connect gives a session,
// the /channel WebSocket carries notifications, GET /api?session_id=S&cmd=... runs a command on the
// softphone's calls. The far end's and the user's actions in the softphone are the public methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace SoftphoneStandIn
{
    /// <summary>
    /// The softphone's calls and add-in sessions, served over HTTP and one WebSocket path.
    /// </summary>
    public class SoftphoneServer
    {
        public const int Port = 5505;

        /// <summary>
        /// How long connecting a call that the add-in answers takes. A real softphone needs a moment
        /// to connect it, and the add-in records its request in that moment.
        /// </summary>
        private const int AnswerDelayMs = 200;

        private readonly object sync = new object();
        private readonly Dictionary<string, AddinSession> sessions = new Dictionary<string, AddinSession>();
        private readonly List<SoftphoneCall> calls = new List<SoftphoneCall>();
        private readonly List<string> commands = new List<string>();
        private HttpServer http;
        private uint nextContactId = 1;
        private bool muted;

        /// <summary>Where the softphone prints what it gets and sends.</summary>
        public TextWriter Out { get; set; } = Console.Out;

        public bool IsRunning => http != null;

        /// <summary>Every /api command received, as "cmd" or "cmd&amp;name=value...".</summary>
        public List<string> Commands
        {
            get { lock (sync) return commands.ToList(); }
        }

        public List<SoftphoneCall> Calls
        {
            get { lock (sync) return calls.ToList(); }
        }

        /// <summary>Sessions whose /channel socket is open.</summary>
        public int ConnectedAddins
        {
            get { lock (sync) return sessions.Values.Count(s => s.ChannelId != null); }
        }

        public void Start()
        {
            lock (sync)
            {
                if (http != null) return;
                var server = new HttpServer(IPAddress.Loopback, Port) { ReuseAddress = true };
                server.OnPost += (s, e) => Handle(e, OnPost);
                server.OnGet += (s, e) => Handle(e, OnGet);
                server.AddWebSocketService("/channel", () => new ChannelService(this));
                server.Start();
                http = server;
            }
            Print($"listening on 127.0.0.1:{Port}");
        }

        /// <summary>
        /// The softphone quits: every socket is closed, and its sessions and calls are gone.
        /// </summary>
        public void Stop()
        {
            HttpServer server;
            lock (sync)
            {
                server = http;
                http = null;
                sessions.Clear();
                calls.Clear();
                muted = false;
            }
            if (server == null) return;
            server.Stop();
            Print("stopped");
        }

        /// <summary>Someone calls the user: a new incoming call rings in the softphone.</summary>
        public SoftphoneCall IncomingCall(string address)
        {
            return StartCall("incoming", address, "ringing");
        }

        /// <summary>The user starts a call in the softphone's own window.</summary>
        public SoftphoneCall OutgoingCall(string address)
        {
            return StartCall("outgoing", address, "open");
        }

        /// <summary>The far end of the current call hangs up.</summary>
        public void FarEndHangsUp()
        {
            EndCall(CurrentCall());
        }

        /// <summary>The user mutes or unmutes the microphone in the softphone.</summary>
        public void Mute(bool mute)
        {
            lock (sync) muted = mute;
            SendCallEvent("CallMuteState", new JObject { ["muted"] = mute });
        }

        /// <summary>The user signs out of the softphone: its calls are dropped.</summary>
        public void SignOut()
        {
            lock (sync)
            {
                calls.Clear();
                muted = false;
            }
            Print("signed out, calls dropped");
            SendToSessions(Notification("SignedOut", new JObject()), null);
        }

        internal bool AttachChannel(string sessionId, string channelId)
        {
            AddinSession session;
            lock (sync)
            {
                if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
                {
                    session = null;
                }
                else
                {
                    session.ChannelId = channelId;
                }
            }
            if (session == null)
            {
                Print($"/channel refused: unknown session {sessionId}");
                return false;
            }
            Print($"/channel open for {session.AddinName} (session {sessionId})");
            Send(channelId, Notification("registration", new JObject { ["accepted"] = true }));
            return true;
        }

        internal void DetachChannel(string channelId)
        {
            lock (sync)
            {
                var session = sessions.Values.FirstOrDefault(s => s.ChannelId == channelId);
                if (session == null) return;
                sessions.Remove(session.SessionId);
            }
            Print("/channel closed, session ended");
        }

        private void Handle(HttpRequestEventArgs e, Func<WebSocketSharp.Net.HttpListenerRequest, Tuple<int, JObject>> handler)
        {
            Tuple<int, JObject> reply;
            try
            {
                reply = handler(e.Request);
            }
            catch (Exception ex)
            {
                reply = Tuple.Create(400, new JObject { ["error"] = ex.Message });
            }
            var body = Encoding.UTF8.GetBytes(reply.Item2.ToString(Formatting.None));
            e.Response.StatusCode = reply.Item1;
            // Each response closes its connection. The add-in's HTTP client would otherwise keep it
            // for its next request, which fails on it once this softphone has stopped and another
            // runs (a SubscribeEvents lost that way is not sent again).
            e.Response.KeepAlive = false;
            e.Response.ContentType = "application/json";
            e.Response.ContentEncoding = Encoding.UTF8;
            e.Response.ContentLength64 = body.Length;
            e.Response.OutputStream.Write(body, 0, body.Length);
            e.Response.Close();
        }

        private Tuple<int, JObject> OnPost(WebSocketSharp.Net.HttpListenerRequest request)
        {
            if (request.Url.AbsolutePath != "/connect")
            {
                return Tuple.Create(404, new JObject { ["error"] = "no such path" });
            }
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            var registration = JObject.Parse(text);
            var uuid = (string)registration["uuid"];
            if (string.IsNullOrEmpty(uuid))
            {
                return Tuple.Create(400, new JObject { ["error"] = "uuid missing" });
            }
            var name = (string)registration.SelectToken("localized_strings.en.name") ?? uuid;
            var session = new AddinSession { SessionId = Guid.NewGuid().ToString("N"), AddinName = name };
            lock (sync) sessions[session.SessionId] = session;
            Print($"POST /connect from {name} (uuid {uuid}, version {registration["version"]}) -> session {session.SessionId}");
            return Tuple.Create(200, new JObject { ["session_id"] = session.SessionId });
        }

        private Tuple<int, JObject> OnGet(WebSocketSharp.Net.HttpListenerRequest request)
        {
            if (request.Url.AbsolutePath != "/api")
            {
                return Tuple.Create(404, new JObject { ["error"] = "no such path" });
            }
            var query = request.QueryString;
            AddinSession session;
            lock (sync) sessions.TryGetValue(query["session_id"] ?? string.Empty, out session);
            if (session == null)
            {
                return Tuple.Create(403, new JObject { ["error"] = "unknown session" });
            }
            var cmd = query["cmd"];
            var args = query.AllKeys.Where(k => k != "session_id" && k != "cmd").Select(k => k + "=" + query[k]).ToList();
            var logged = string.Join("&", new[] { cmd }.Concat(args));
            lock (sync) commands.Add(logged);
            Print("GET /api " + logged);
            var status = RunCommand(session, cmd, query);
            return Tuple.Create(200, new JObject { ["request"] = new JObject { ["type"] = "response", ["command"] = cmd, ["status"] = status } });
        }

        private string RunCommand(AddinSession session, string cmd, System.Collections.Specialized.NameValueCollection query)
        {
            switch (cmd)
            {
                case "SubscribeEvents":
                    lock (sync)
                    {
                        foreach (var group in (query["events"] ?? string.Empty).Split(','))
                        {
                            session.Subscriptions.Add(group.Trim());
                        }
                    }
                    return "ok";
                case "ShowClientWindow":
                    Print("window brought to the front");
                    return "ok";
                case "CallAnswer":
                    Thread.Sleep(AnswerDelayMs);
                    return ChangeState(FindCall("ringing"), "open");
                case "CallHangup":
                    return EndCall(CurrentCall());
                case "CallHold":
                    return query["hold"] == "1"
                        ? ChangeState(FindCall("open"), "onhold")
                        : ChangeState(FindCall("onhold"), "open");
                case "CallMute":
                    Mute(query["mute"] == "1");
                    return "ok";
                case "StartCommunication":
                    var address = query["addr"];
                    if (string.IsNullOrEmpty(address)) return "no address";
                    OutgoingCall(address);
                    return "ok";
                default:
                    return "unknown command";
            }
        }

        private SoftphoneCall StartCall(string direction, string address, string state)
        {
            SoftphoneCall call;
            lock (sync)
            {
                call = new SoftphoneCall { ContactId = nextContactId++, Direction = direction, Address = address, State = state };
                calls.Add(call);
            }
            Print($"{direction} {call}");
            SendCallEvent("NewCall", new JObject { ["contact_id"] = call.ContactId, ["direction"] = call.Direction, ["address"] = call.Address, ["type"] = "sip" });
            SendCallState(call);
            return call;
        }

        /// <summary>The call a hang-up applies to: an open call, else a ringing one, else a held one.</summary>
        private SoftphoneCall CurrentCall()
        {
            return FindCall("open") ?? FindCall("ringing") ?? FindCall("onhold");
        }

        private SoftphoneCall FindCall(string state)
        {
            lock (sync) return calls.FirstOrDefault(c => c.State == state);
        }

        private string ChangeState(SoftphoneCall call, string state)
        {
            if (call == null)
            {
                Print("no call for that");
                return "no call";
            }
            lock (sync) call.State = state;
            SendCallState(call);
            return "ok";
        }

        private string EndCall(SoftphoneCall call)
        {
            if (call == null)
            {
                Print("no call to end");
                return "no call";
            }
            lock (sync)
            {
                calls.Remove(call);
                call.State = "closed";
                if (calls.Count == 0) muted = false;
            }
            SendCallState(call);
            return "ok";
        }

        private void SendCallState(SoftphoneCall call)
        {
            SendCallEvent("CallState", new JObject
            {
                ["contact_id"] = call.ContactId,
                ["state"] = call.State,
                ["direction"] = call.Direction,
                ["address"] = call.Address,
                ["type"] = "sip",
            });
        }

        private void SendCallEvent(string name, JObject parameters)
        {
            SendToSessions(Notification(name, parameters), "Calls");
        }

        private static string Notification(string name, JObject parameters)
        {
            return new JObject { ["notification"] = new JObject { ["event"] = name, ["parameters"] = parameters } }.ToString(Formatting.None);
        }

        private void SendToSessions(string frame, string subscription)
        {
            List<string> channels;
            lock (sync)
            {
                channels = sessions.Values
                    .Where(s => s.ChannelId != null && (subscription == null || s.Subscriptions.Contains(subscription)))
                    .Select(s => s.ChannelId).ToList();
            }
            if (channels.Count == 0)
            {
                Print("no add-in to tell: " + frame);
            }
            foreach (var channel in channels)
            {
                Send(channel, frame);
            }
        }

        private void Send(string channelId, string frame)
        {
            var server = http;
            if (server == null) return;
            Print("-> " + frame);
            server.WebSocketServices["/channel"].Sessions.SendTo(frame, channelId);
        }

        private void Print(string what)
        {
            lock (Out) Out.WriteLine("[softphone] " + what);
        }
    }
}
