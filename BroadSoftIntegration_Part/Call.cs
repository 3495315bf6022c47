/*
 * Holds one call's id, state, direction, conference id, remote-hold flag and caller id as settable
 * properties, with a one-line text form for logs.
 */
namespace BroadSoftIntegration_Part
{
    
    public class Call : ICall
    {
        public string CallId { get; set; }

        public CallState CallState { get; set; }

        public CallDirection CallDirection { get; set; }

        public string ConferenceId { get; set; }
             
        public bool OnRemotehold { get; set; }

        public string CallerId { get; set; }

        public override string ToString()
        {
            // CallerId is printed under the label "displayname".
            return string.Format("Id: {0}, type: {1}, state: {2}, displayname: {3}, conferenceId: {4}, onRemoteHold: {5}", CallId, CallDirection, CallState, CallerId, ConferenceId, OnRemotehold);
        }
    }
}
