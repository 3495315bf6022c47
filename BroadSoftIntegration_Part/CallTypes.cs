using System;
using System.Collections.Generic;
using System.Linq;
using TelephonyApi;

namespace BroadSoftIntegration_Part
{
    /// <summary>
    /// Direction of a call
    /// </summary>
    public enum CallDirection
    {
        /// <summary>
        /// Numeric values are explicit, so reordering the members does not change them.
        /// </summary>
        IncomingCall = 0,
        OutgoingCall = 1,
    }

    /// <summary>
    /// State of a call
    /// </summary>
    public enum CallState
    {
        /// <summary>
        /// The Pending states mark a request that has been sent but not yet confirmed.
        /// </summary>
        OutgoingRing = 0,
        IncomingRing = 1,
        InProgress = 2,
        OnLocalHold = 3,
        FinishPending = 4,
        InProgressPending = 5,
        OnHoldPending = 6,
        IncomingRingInProgressPending = 7,
    }

    /// <summary>
    /// Interface for a Call
    /// </summary>
    public interface ICall
    {
        string CallId { get; set; }
        string ConferenceId { get; set; }
        bool OnRemotehold { get; set; }
        string CallerId { get; set; }
        CallState CallState { get; set; }
        CallDirection CallDirection { get; set; }

        string ToString();
    }



    /// <summary>
    /// Interface for calls
    /// </summary>
    public interface ICalls
    {
        List<ICall> AllCalls { get; }
        List<ICall> OnHoldCalls { get; }

        /// <summary>
        /// returns number of concurrent calls
        /// </summary>
        int NumberOfCalls { get; }

        /// <summary>
        /// Used for external software to create a call.
        /// This method must be called by the softphone or headset when:
        /// - A new incoming or outgoing call has been raised
        /// - When an existing call has been removed such as MakeIt, CallIt and Dial
        /// Using a Teams call handling scenario here’s a sequence that would make the lamp state correct:
        /// - IncomingVoip/Pstn: start timer to avoid lamp turning yellow (during incoming call ringing Microsoft doesn’t change the idle/busy state)
        /// - OutgoingVoip/Pstn: lamp red
        /// - IncomingTransfer: lamp red.
        /// - OutgoingTransfer: stop timer and set lamp state according to users local presence.
        /// - Teams confirms transfer and setLocalState is overruled by Microsoft with presence state. Lamp turns green.
        /// - Teams confirms consult and hold and you get the keyPad up and can dial a target number. Lamp turns red by UcBroker (UcBroker.SetTransferState(new TransferState(ExecutionState.CONsulting_PROgress)))
        /// - Teams performs consult. User can by pressing answer/clear choose to put users original call back on hold or put consulting call on hold or cancel user.
        ///   Lamp is red.
        /// - IncomingJoin: Set a timer to avoid lamp state turning yellow.
        /// - End call and lamp sets accordingly to users local state.
        /// </summary>
        /// <param name="callId"> The callId must be unique number which the softphone provides. This callId is that used to identify calls in many of the UCC methods.
        /// The callId does not have to be a sequential number, but this is highly recommended in <see cref="IApplicationConnectivity.AppUpdateCall(string,carina manual api v3_2_1.csLine, ActiveCall)"/></param>
        /// <param name="callState">Set the call state as the Incoming/Outgoing Ring or In Progress</param>
        /// <param name="callerId">If needed a callerId number can be set. default null</param>
        /// <param name="conferenceId">conferenceId is simple and must be the same for all participants in the conference call. In an UCC controlled conference call <see cref="IApplicationConnectivity.AppUpdateConference"/></param>
        void PlaceCall(string callId, CallState callState, CallDirection callDirection, string callerId = null, string conferenceId = null);

        /// <summary>
        /// Used to end a call and remove the callId from the calls list. And will deactivate devices from the headset.
        /// </summary>
        /// <param name="callId">unique callId</param>
        void EndCall(string callId);

        /// <summary>
        /// Gets a List of all conference calls
        /// </summary>
        /// <returns></returns>
        List<ICall> GetConferenceCalls(string conferenceId);

        /// <summary>
        /// Returns a list of all the ongoing conference calls
        /// </summary>
        /// <returns></returns>
        List<ICall> GetConferenceCalls();

        ICall GetNextOnHoldCall();
        /// <summary>
        /// gets a call with its instance id
        /// </summary>
        /// <param name="callId">the call id from a call instance</param>
        /// <returns></returns>
        ICall FindCall(string callId);

        /// <summary>
        /// verify softphone has a call is a certain state
        /// </summary>
        /// <param name="callState">the call state to find calls for</param>
        /// <returns></returns>
        bool Any(CallState callState);
        /// <summary>
        /// finds a call of a given state 
        /// </summary>
        /// <param name="callState">call state to find the call by</param>
        /// <returns></returns>
        ICall FindCall(CallState callState);

        /// <summary>
        /// update the call state based on calld id and desired new state
        /// </summary>
        /// <param name="callId">unique callId</param>
        /// <param name="newCallState">future value of call state</param>
        void SetCallState(string callId, CallState newCallState);

        string ToString();
    }
}
