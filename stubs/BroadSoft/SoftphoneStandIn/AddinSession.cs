// Stand-in for the softphone (its local add-in API): one add-in's session.
using System.Collections.Generic;

namespace SoftphoneStandIn
{
    /// <summary>
    /// A session given out by POST /connect: the add-in's registration, the id of its /channel
    /// socket once open, and the event groups it subscribed to.
    /// </summary>
    public class AddinSession
    {
        public string SessionId { get; set; }
        public string AddinName { get; set; }
        public string ChannelId { get; set; }
        public HashSet<string> Subscriptions { get; } = new HashSet<string>();
    }
}
