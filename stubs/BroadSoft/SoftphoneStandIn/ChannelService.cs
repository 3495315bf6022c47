// Stand-in for the softphone (its local add-in API): the /channel WebSocket on which an add-in
// session receives the softphone's notifications.
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SoftphoneStandIn
{
    /// <summary>
    /// One add-in's socket. It must name a session that POST /connect gave out; the softphone then
    /// tells it that its registration was accepted.
    /// </summary>
    public class ChannelService : WebSocketBehavior
    {
        private readonly SoftphoneServer server;

        public ChannelService(SoftphoneServer server)
        {
            this.server = server;
        }

        protected override void OnOpen()
        {
            var sessionId = Context.QueryString["session_id"];
            if (!server.AttachChannel(sessionId, ID))
            {
                Context.WebSocket.Close(CloseStatusCode.PolicyViolation, "unknown session");
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            server.DetachChannel(ID);
        }
    }
}
