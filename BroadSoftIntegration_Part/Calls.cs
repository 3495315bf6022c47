/*
 * Keeps an in-memory registry of calls in two lists: every call, and the calls on local hold, in
 * the order they went on hold. PlaceCall, SetCallState and EndCall keep the hold list in step with
 * each call's state, and the queries search allCalls in insertion order. Both lists are handed out
 * as live objects, so changing them, or setting CallState on an ICall directly, skips that
 * bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace BroadSoftIntegration_Part
{
    public class Calls : ICalls
    {
        private readonly List<ICall> allCalls = new List<ICall>();
        private readonly List<ICall> onHoldCalls = new List<ICall>();

        public Calls()
        {
            allCalls = new List<ICall>();
            onHoldCalls = new List<ICall>();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<ICall> AllCalls
        {
            get { return allCalls; }
        }

        public List<ICall> OnHoldCalls
        {
            get { return onHoldCalls; }
        }

        public int NumberOfCalls
        {
            get { return allCalls.Count; }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            try
            {
                var callstring = string.Empty;
                // Each call's text is followed by ", ", and the last two characters are cut below;
                // two calls A and B give "A, B, " and then "A, B", and no calls give an empty
                // string.
                AllCalls.ForEach(c => { callstring += c.ToString() + ", "; });
                if (!string.IsNullOrEmpty(callstring))
                {
                    callstring = callstring.Substring(0, callstring.Length - 2);
                }
                return callstring ?? string.Empty;
            }
            catch (Exception ex)
            {
                return "Exception : " + ex.Message;
            }
        }

        /// <summary>
        /// Uses string equality, so a null conferenceId matches calls whose ConferenceId is null,
        /// not those with an empty one.
        /// </summary>
        public List<ICall> GetConferenceCalls(string conferenceId)
        {
            return allCalls.Where(call => call.ConferenceId == conferenceId).ToList();
        }

        /// <summary>
        /// Returns every call that has any non-empty conference id.
        /// </summary>
        public List<ICall> GetConferenceCalls()
        {
            return allCalls.Where(call => !string.IsNullOrEmpty(call.ConferenceId)).ToList();
        }

        public void PlaceCall(string callId, CallState callState, CallDirection callDirection, string callerId = null, string conferenceId = null)
        {
            var c = new Call() { CallId = callId, CallState = callState, CallDirection = callDirection, CallerId = callerId, ConferenceId = conferenceId };
            allCalls.Add(c);
            // A call created already on local hold joins the hold queue at once.
            if (callState == CallState.OnLocalHold)
            {
                onHoldCalls.Add(c);
            }
        }

        public ICall GetNextOnHoldCall()
        {
            // The first entry is the current call that joined the hold list earliest; null when
            // nothing is on hold.
            return onHoldCalls.FirstOrDefault();
        }

        public bool Any(CallState callState)
        {
            return allCalls.Any(call => call.CallState == callState);
        }

        public ICall FindCall(string callId)
        {
            // With duplicate ids, only the earliest-added call is found.
            return allCalls.FirstOrDefault(call => call.CallId == callId);
        }

        public ICall FindCall(CallState callState)
        {
            return allCalls.FirstOrDefault(call => call.CallState == callState);
        }

        public void EndCall(string callId)
        {
            var c = FindCall(callId);
            if (c != null)
            {
                // The hold list is cleaned before removal so it never keeps a call that allCalls
                // no longer has.
                if (c.CallState == CallState.OnLocalHold)
                {
                    onHoldCalls.Remove(c);
                }
                allCalls.Remove(c);
            }
        }

        public void SetCallState(string callId, CallState newCallState)
        {
            var c = FindCall(callId);
            if (c != null)
            {
                // Only real transitions into or out of OnLocalHold touch the list, so setting
                // OnLocalHold twice does not add the call twice.
                if (c.CallState != CallState.OnLocalHold && newCallState == CallState.OnLocalHold)
                {
                    OnHoldCalls.Add(c);
                }
                if (c.CallState == CallState.OnLocalHold && newCallState != CallState.OnLocalHold)
                {
                    OnHoldCalls.Remove(c);
                }
                // The state is written last because both checks above must read the old state.
                c.CallState = newCallState;
            }
        }
    }
}
