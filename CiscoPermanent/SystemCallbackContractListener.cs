using System;
using System.ServiceModel;
using CiscoUCIntegration_Part.SystemCallbackListener;

namespace CiscoPermanent
{
    // SystemCallbackListener implementation
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class SystemCallbackContractListener : SystemCallbackListener
    {
        private CCisco ciscoUC;
        /// <summary>
        /// Eagerly created single instance, matching the single-instance WCF behaviour, so the host
        /// and GetInstance refer to one object.
        /// </summary>
        private static readonly SystemCallbackContractListener mSysListenerInstance = new SystemCallbackContractListener();

        public static SystemCallbackContractListener GetInstance()
        {
            return mSysListenerInstance;
        }

        private SystemCallbackContractListener() { }

        internal void SetCiscoUC(CCisco ciscoUC)
        {
            this.ciscoUC = ciscoUC;
        }

        // Signal sent when COP has successfully started.
        public void onStarted(onStarted e)
        {
            // Start-up details are dropped if they arrive before SetCiscoUC, so the target should
            // be set before the callback host opens.
            if (ciscoUC != null)
            {
                ciscoUC.CopStarted(e.securityKeyFile, e.portNumber);
            }
        }

        // Signal sent as part of COP heartbeat mechanism.
        public heartbeatResponse heartbeat(heartbeatRequest e)
        {
            // Always answers true, whether or not a target has been set, so the service sees the
            // plug-in as alive from the moment it is hosted.
            return new heartbeatResponse(true);
        }

        // Signal sent when an error occurs.
        public void onError(onError e)
        {
            // Errors are only logged once a target has been set.
            if (ciscoUC != null)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Error message from SystemCallbackContractListener.onError: " + e.Error.ToString());
            }
        }

        // Signal sent when capabilities are updated.
        public void onCapabilitiesUpdated(onCapabilitiesUpdated e)
        {
        }

        // Signal sent when system snapshot is initialized.
        public void onSystemSnapshot(onSystemSnapshot e)
        {
        }

        // Signal sent when server health is updated.
        public void onServerHealthUpdated(onServerHealthUpdated e)
        {
        }
    }
    // System Callback Contract implemenation - End
}
