/*
 * Receives phone callback events on one shared service instance and passes participant updates to
 * the CCisco object given to SetCiscoUC. Only participant updates do any work: the conversation
 * id, contact id and call state are forwarded, and any exception is logged instead of escaping the
 * callback. All other events are accepted and ignored.
 */
using System;
using System.ServiceModel;
using CiscoUCIntegration_Part.PhoneCallbackListener;

namespace CiscoPermanent
{
    // PhoneCallbackListener implemenation
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class PhoneCallbackContractListener : PhoneCallbackListener
    {
        private CCisco ciscoUC;
        /// <summary>
        /// Created eagerly, and the private constructor means GetInstance always returns this
        /// object, in line with the single-instance service behaviour.
        /// </summary>
        private static readonly PhoneCallbackContractListener mPhoneListenerInstance = new PhoneCallbackContractListener();
        public static PhoneCallbackContractListener GetInstance()
        {
            return mPhoneListenerInstance;
        }

        private PhoneCallbackContractListener() { }

        /// <summary>
        /// A later call replaces the target, and passing null stops forwarding.
        /// </summary>
        internal void SetCiscoUC(CCisco ciscoUC)
        {
            this.ciscoUC = ciscoUC;
        }

        void PhoneCallbackListener.onPhoneParticipantUpdated(onPhoneParticipantUpdated e)
        {
            // Updates that arrive before SetCiscoUC is called are dropped without logging.
            if (ciscoUC != null)
            {
                try {
                    ciscoUC.OnPhoneParticipantUpdated(e.phoneParticipant.conversationId, e.phoneParticipant.contactId, e.phoneParticipant.callState);
                } catch (Exception ex)
                {
                    // Only the exception message is logged, not its stack trace.
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("CiscoUCIntegration_Part.CiscoUCUnSecured, PhoneCallbackContractListener.onPhoneParticipantUpdated: " + ex.Message);
                }
            }
        }

        void PhoneCallbackListener.onLineStateUpdated(onLineStateUpdated e)
        {

        }

        void PhoneCallbackListener.onPhoneSnapshot(onPhoneSnapshot e)
        {

        }

        void PhoneCallbackListener.onPhoneReset(onPhoneReset e)
        {

        }

        void PhoneCallbackListener.onError(onError e)
        {

        }

        void PhoneCallbackListener.onLineStateRemoved(onLineStateRemoved e)
        {

        }

        void PhoneCallbackListener.onDefaultLineUpdated(onDefaultLineUpdated e)
        {

        }

        void PhoneCallbackListener.onDoNotDisturbUpdated(onDoNotDisturbUpdated e)
        {

        }

        void PhoneCallbackListener.onCallParked(onCallParked e)
        {

        }

        void PhoneCallbackListener.onCapabilitiesUpdated(onCapabilitiesUpdated e)
        {

        }
    }
}
