/*
 * Receives WCF callback notifications for configuration, conversation and device events through
 * three listener-contract implementations, each kept as a single eagerly created instance that WCF
 * uses for every call. The device and conversation handlers get their CiscoIntegration through
 * SetIntegration, which CiscoIntegration's constructor calls with itself. Until then the
 * integration field is null, and the conversation handler ignores notifications. Of the
 * conversation callbacks, only onConversationStarted does any work. It reads the conversation's
 * media, capabilities and participants, decides whether the call is incoming, and forwards the
 * conversation id, local contact id and caller details to integration.ex. Exceptions inside it are
 * logged and not rethrown.
 */
using System;

namespace CiscoUCIntegration_Part
{
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    internal sealed partial class ConfigCallbackHandler : CiscoUCIntegration_Part.ConfigCallbackListener.ConfigCallbackListener
    {
        private CiscoIntegration integration;
        /// <summary>
        /// Private so that the static instance below is the only object of this type.
        /// </summary>
        private ConfigCallbackHandler()
        {
        }

        /// <summary>
        /// singleton designing pattern to get instance of callback handler
        /// </summary>
        private static readonly ConfigCallbackHandler instance = new ConfigCallbackHandler();

    }
    /// <summary>
    /// InstanceContextMode.Single makes WCF route every callback to one object, which matches the
    /// single static instance this class exposes.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    internal sealed class ConversationCallbackHandler : CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener
    {
        private CiscoIntegration integration;
        /// <summary>
        /// Private so GetInstance always hands out the same object, and the integration set on it
        /// is the one the callbacks see.
        /// </summary>
        private ConversationCallbackHandler()
        {
        }

        /// <summary>
        /// singleton designing pattern to get instance of callback handler
        /// </summary>
        private static readonly ConversationCallbackHandler instance = new ConversationCallbackHandler();

        /// <summary>
        /// Returns the instance built by the static field initializer; the runtime runs that
        /// initializer before first use, so no locking is needed here.
        /// </summary>
        public static ConversationCallbackHandler GetInstance()
        {
            return instance;
        }
        /// <summary>
        /// Stores the integration that callbacks forward to. Events that arrive before this call
        /// are dropped by the null check in onConversationStarted.
        /// </summary>
        internal void SetIntegration(CiscoIntegration integration)
        {
            this.integration = integration;
        }

        /// <summary>
        /// Example: local media[0] is VOICE and capabilities contain ACCEPT_INCOMING_CONVERSATION,
        /// and the remote participant whose participantId equals initiatorParticipantId has an
        /// address and display name. That is forwarded as ex(conversationId, contactId, address,
        /// displayName). Without that capability, the first remote participant's address and the
        /// passive flag are forwarded instead.
        /// </summary>
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onConversationStarted(CiscoUCIntegration_Part.ConversationCallbackListener.onConversationStarted e)
        {
            // Defaults used when the conversation lacks the data: not incoming, not passive, and
            // empty caller id and name.
            bool isIncomingCall = false;
            bool isPhoneCallPassive = false;
            string incomingCallerID = string.Empty;
            string incomingCallerName = string.Empty;
            // With no integration set yet, the notification is silently ignored.
            if (integration != null)
            {
                try
                {

                    if (e.conversation.localParticipant.mediaData != null)
                    {
                        // Only the first local media entry decides the passive flag.
                        isPhoneCallPassive = e.conversation.localParticipant.mediaData[0].state == CiscoUCIntegration_Part.ConversationCallbackListener.MediaState.PASSIVE;
                    }

                    // A call counts as incoming only when local media[0] is VOICE and the
                    // capability list offers accepting an incoming conversation.
                    if (e.conversation.capabilities != null && e.conversation.localParticipant.mediaData != null && e.conversation.localParticipant.mediaData[0].type == CiscoUCIntegration_Part.ConversationCallbackListener.MediaType.VOICE)
                    {
                        foreach (CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCapability capability in e.conversation.capabilities)
                        {
                            // The loop does not stop early, but repeated entries only set the same
                            // flag again.
                            if (capability == CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCapability.ACCEPT_INCOMING_CONVERSATION)
                            {
                                isIncomingCall = true;
                            }
                        }
                    }

                    if (e.conversation.remoteParticipants != null)
                    {
                        if (isIncomingCall)
                        {
                            foreach (CiscoUCIntegration_Part.ConversationCallbackListener.Participant remoteParticipant in e.conversation.remoteParticipants)
                            {
                                // The caller is the remote participant that started the
                                // conversation. If several match, the last one wins; if none
                                // match, id and name stay empty strings.
                                if (e.conversation.initiatorParticipantId == remoteParticipant.participantId && remoteParticipant.mediaData != null)
                                {
                                    incomingCallerID = remoteParticipant.mediaData[0].address;
                                    incomingCallerName = remoteParticipant.mediaData[0].displayName;
                                }
                            }
                        }
                    }
                   
                    if (isIncomingCall)
                    {
                        // Incoming calls use the four-string overload, which carries the caller's
                        // display name.
                        integration.ex(e.conversation.conversationId, e.conversation.localParticipant.contactId, incomingCallerID, incomingCallerName);
                    }
                    else
                    {
                        // For calls that are not incoming, only the first remote participant is
                        // looked at.
                        if (e.conversation.remoteParticipants != null && e.conversation.remoteParticipants.Length > 0)
                        {
                            // If the first remote participant has no media or its first media is
                            // not VOICE, nothing is forwarded for this conversation.
                            if (e.conversation.remoteParticipants[0].mediaData != null && e.conversation.remoteParticipants[0].mediaData[0].type == CiscoUCIntegration_Part.ConversationCallbackListener.MediaType.VOICE)
                            {
                                incomingCallerID = e.conversation.remoteParticipants[0].mediaData[0].address;
                                integration.ex(e.conversation.conversationId, e.conversation.localParticipant.contactId, incomingCallerID, isPhoneCallPassive);
                            }
                        }
                        else
                        {
                            // With a null or empty remote participant list, the call is still
                            // forwarded, with an empty caller id.
                            integration.ex(e.conversation.conversationId, e.conversation.localParticipant.contactId, incomingCallerID, isPhoneCallPassive);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed, so the WCF callback returns normally even when the
                    // conversation data is incomplete.
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("CiscoIntegration - Error in onConversationStartedNotification : " + ex.Message);
                }
            }
        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onConversationEnded(CiscoUCIntegration_Part.ConversationCallbackListener.onConversationEnded e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onConversationSnapshot(CiscoUCIntegration_Part.ConversationCallbackListener.onConversationSnapshot e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onParticipantAdded(CiscoUCIntegration_Part.ConversationCallbackListener.onParticipantAdded e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onParticipantRemoved(CiscoUCIntegration_Part.ConversationCallbackListener.onParticipantRemoved e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onParticipantMediaDataUpdated(CiscoUCIntegration_Part.ConversationCallbackListener.onParticipantMediaDataUpdated e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onError(CiscoUCIntegration_Part.ConversationCallbackListener.onError e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onParticipantChanged(CiscoUCIntegration_Part.ConversationCallbackListener.onParticipantChanged e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onRemoteMediaOffered(CiscoUCIntegration_Part.ConversationCallbackListener.onRemoteMediaOffered e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onCapabilitiesUpdated(CiscoUCIntegration_Part.ConversationCallbackListener.onCapabilitiesUpdated e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onConversationCapabilitiesUpdated(CiscoUCIntegration_Part.ConversationCallbackListener.onConversationCapabilitiesUpdated e)
        {

        }
        void CiscoUCIntegration_Part.ConversationCallbackListener.ConversationCallbackListener.onConversationConfigUpdated(CiscoUCIntegration_Part.ConversationCallbackListener.onConversationConfigUpdated e)
        {

        }
    }
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    internal sealed class DeviceCallbackHandler : CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener
    {
        /// <summary>
        /// Set through SetIntegration by CiscoIntegration's constructor; null before that.
        /// </summary>
        private CiscoIntegration integration;
        private DeviceCallbackHandler()
        {
        }

        /// <summary>
        /// singleton designing pattern to get instance of callback handler
        /// </summary>
        private static readonly DeviceCallbackHandler instance = new DeviceCallbackHandler();
        /// <summary>
        /// Returns the instance built by the static field initializer, shared by WCF and by
        /// CiscoIntegration.
        /// </summary>
        public static DeviceCallbackHandler GetInstance()
        {
            return instance;
        }
        internal void SetIntegration(CiscoIntegration integration)
        {
            this.integration = integration;
        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onError(CiscoUCIntegration_Part.DeviceCallbackListener.onError e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onDeviceSnapshot(CiscoUCIntegration_Part.DeviceCallbackListener.onDeviceSnapshot e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onDeviceUpdated(CiscoUCIntegration_Part.DeviceCallbackListener.onDeviceUpdated e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onDeviceSelected(CiscoUCIntegration_Part.DeviceCallbackListener.onDeviceSelected e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onDeviceRemoved(CiscoUCIntegration_Part.DeviceCallbackListener.onDeviceRemoved e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onCapabilitiesUpdated(CiscoUCIntegration_Part.DeviceCallbackListener.onCapabilitiesUpdated e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onPhoneModeUpdated(CiscoUCIntegration_Part.DeviceCallbackListener.onPhoneModeUpdated e)
        {

        }
        void CiscoUCIntegration_Part.DeviceCallbackListener.DeviceCallbackListener.onDeviceAdded(CiscoUCIntegration_Part.DeviceCallbackListener.onDeviceAdded e)
        {

        }
    }
}
