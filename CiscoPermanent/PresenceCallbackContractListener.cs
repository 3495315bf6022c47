using System;
using System.ServiceModel;
using CiscoUCIntegration_Part.PresenceCallbackListener;

namespace CiscoPermanent
{
    // PresenceCallbackListener implementation
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class PresenceCallbackContractListener : PresenceCallbackListener
    {
        private CCisco ciscoUC;
        /// <summary>
        /// One shared listener for all presence callbacks; WCF is told to use a single instance, so
        /// this object is the one the host dispatches to.
        /// </summary>
        private static readonly PresenceCallbackContractListener mPresenceListenerInstance = new PresenceCallbackContractListener() ;

        public static PresenceCallbackContractListener GetInstance()
        {
            return mPresenceListenerInstance;
        }

        private PresenceCallbackContractListener() { }

        /// <summary>
        /// Until this is called with a non-null value, errors are not logged.
        /// </summary>
        public void SetCiscoUC(CCisco ciscoUC)
        {
            this.ciscoUC = ciscoUC;
        }

        // Signal sent when an error occurs.
        public void onError(onError e)
        {
            // The error is only logged once a target has been set, even though the target itself
            // is not used here.
            if (ciscoUC != null)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Error message from PresenceCallbackContractListener.onError: " + e.Error);
            }
        }

        // Signal sent when capabilities are changed.
        public void onCapabilitiesUpdated(onCapabilitiesUpdated e)
        {
        }

        // Signal sent when presence is initialized.
        public void onPresenceSnapshot(onPresenceSnapshot e)
        {
        }

        // Signal sent when custom presence state is updated.
        public void onCustomPresenceStatesUpdated(onCustomPresenceStatesUpdated e)
        {
        }

        // Signal sent when derived presence is updated.
        public void onDerivedPresenceUpdated(onDerivedPresenceUpdated e)
        {
        }

        // Signal sent when privacy list is updated.
        public void onPrivacyListUpdated(onPrivacyListUpdated e)
        {
        }

        //Signal sent when subscription request is received.
        public void onSubscriptionRequest(onSubscriptionRequest e)
        {
        }
    }
}
