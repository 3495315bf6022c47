/*
 * Builds the object that ties the callback handler singletons, the service client objects and a
 * set of timers together. The constructor derives data file paths from the per-user local
 * application data folder, and listener addresses from application settings. It creates the
 * service objects and opens a presence channel configured from the assembly's own .config file. It
 * then registers itself with the device and conversation callback handlers and several other
 * objects. Last, it creates four timers that stay stopped until some other code gives them a due
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Configuration;
using System.Reflection;
using System.IO;
using CiscoUCIntegration_Part.Properties;
using System.ServiceModel.Configuration;
using System.ServiceModel;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Windows.Forms;

namespace CiscoUCIntegration_Part
{
    internal sealed partial class CiscoIntegration : d
    {
        /// <summary>
        /// Delegate types for the argument shapes used by the callbacks; the constructor creates
        /// one instance of each.
        /// </summary>
        private delegate void BoolHandler(bool p0);
        private delegate void CallStateHandler(string p0, string p1, CiscoUCIntegration_Part.PhoneCallbackListener.CallState p2);
        private delegate void FourStringHandler(string p0, string p1, string p2, string p3);
        private delegate void ThreeStringBoolHandler(string p0, string p1, string p2, bool p3);
        private delegate void StringIntHandler(string p0, int p1);
        private delegate void StringHandler(string p0);

        private string appDataFolder = string.Empty;
        private string configServiceXmlPath = string.Empty;
        private string configServiceDbPath = string.Empty;
        private string textValue1 = string.Empty;
        private string textValue2 = string.Empty;
        private string textValue3 = string.Empty;
        private string textValue4 = string.Empty;
        private string textValue5 = string.Empty;
        private string textValue6 = string.Empty;
        /// <summary>
        /// Millisecond periods read from application settings and used as the periods of the
        /// connect and check-running timers.
        /// </summary>
        private int csfConnectDelayTime;
        private int checkCsfRunningDelayTime;
        private q mainInterface;
        private l owner;
        private StringIntHandler stringIntHandler;
        private FourStringHandler fourStringHandler;
        private ThreeStringBoolHandler threeStringBoolHandler;
        private CallStateHandler callStateHandler;
        private BoolHandler boolHandler;
        /// <summary>
        /// Every listener URI is this setting followed by a fixed path segment.
        /// </summary>
        private string baseListenerUrl;
        private Uri configCallbackUri;
        private ServiceHost configCallbackHost;
        private Uri configServiceUri;
        private ServiceHost configServiceHost;
        private Uri conversationCallbackUri;
        private ServiceHost conversationCallbackHost;
        private Uri conversationServiceUri;
        private ServiceHost conversationServiceHost;
        private Uri deviceCallbackUri;
        private ServiceHost deviceCallbackHost;
        private Uri deviceServiceUri;
        private ServiceHost deviceServiceHost;
        private Uri phoneCallbackUri;
        /// <summary>
        /// Readonly, so only the constructor can assign it; it stays null if creating the channel
        /// throws.
        /// </summary>
        private readonly PresenceService.PresenceService presenceService;
        private ServiceHost phoneCallbackHost;
        private System.Threading.Timer connectTimer;
        private System.Threading.Timer pollTimer;
        private System.Threading.Timer checkRunningTimer;
        private System.Threading.Timer singleShotTimer;
        private IntPtr windowHandle = IntPtr.Zero;
        private AudioService.AudioService audioService;
        private ConfigService.ConfigService configService;
        private ConversationService.ConversationService conversationService;
        private DeviceService.DeviceService deviceService;
        private PhoneService.PhoneService phoneService;
        private SystemService.SystemService systemService;
        /// <summary>
        /// One-element arrays allocated once in the constructor.
        /// </summary>
        private ConversationService.MediaType[] mediaTypes;
        private ConversationService.Media[] media;
        private ConversationService.Participant[] participants;
        private bool statusFlag1;
        private bool statusFlag2;
        private bool statusFlag3;
        private bool statusFlag4;
        private bool statusFlag5;
        private List<string> pendingItems;

        public CiscoIntegration(q mainInterface, l owner)
        {

            this.owner = owner;
            this.mainInterface = mainInterface;
            
            // All three paths sit under the current user's local application data folder, so each
            // Windows user gets separate files.
            appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InterAction");
            configServiceXmlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InterAction/ConfigService/ConfigService.xml");
            configServiceDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InterAction/ConfigService/ConfigService.sqlite");
            baseListenerUrl = Settings.Default.BaseListenerUrl;
            csfConnectDelayTime = Settings.Default.CSFConnectDelayTime;
            checkCsfRunningDelayTime = Settings.Default.CheckCSFRunningDelayTime;
            // The path segment is appended with a leading slash, so the setting should not end
            // with one, or the URI gets a double slash.
            configCallbackUri = new Uri(baseListenerUrl + "/ConfigCallbackListenerService");
            configServiceUri = new Uri(baseListenerUrl + "/ConfigServiceListenerService");
            conversationCallbackUri = new Uri(baseListenerUrl + "/ConversationCallbackListenerService");
            conversationServiceUri = new Uri(baseListenerUrl + "/ConversationServiceListenerService");
            deviceCallbackUri = new Uri(baseListenerUrl + "/DeviceCallbackListenerService");
            deviceServiceUri = new Uri(baseListenerUrl + "/DeviceServiceListenerService");
            phoneCallbackUri = new Uri(baseListenerUrl + "/PhoneCallbackListenerService");
            audioService = new AudioService.AudioService();
            configService = new ConfigService.ConfigService();
            conversationService = new ConversationService.ConversationService();
            deviceService = new DeviceService.DeviceService();
            phoneService = new PhoneService.PhoneService();
            systemService = new SystemService.SystemService();
            try
            {
                // The config file is looked up next to this assembly rather than next to the host
                // executable.
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string configPath = Path.Combine(assemblyFolder, "CiscoUCIntegration_Part.dll.config");
                Logger.Write("CiscoIntegration : configpath :" + configPath);
                Configuration configuration;
                ConfigurationChannelFactory<PresenceService.PresenceService> presenceChannelFactory;
                ExeConfigurationFileMap exeConfigurationFileMap = new ExeConfigurationFileMap();
                exeConfigurationFileMap.ExeConfigFilename = configPath;
                // Opening a mapped configuration reads this dll's own .config, so the WCF client
                // endpoint does not need to be defined in the host application's config.
                configuration = ConfigurationManager.OpenMappedExeConfiguration(exeConfigurationFileMap, ConfigurationUserLevel.None);
                // The endpoint is looked up by this name in that configuration; passing a null
                // address takes the address from the endpoint entry.
                presenceChannelFactory = new ConfigurationChannelFactory<PresenceService.PresenceService>("CiscoDarTranslationMem", configuration, null);
                presenceService = presenceChannelFactory.CreateChannel();
                Logger.Write("CiscoIntegration : Done with status maps");

            }
            catch (Exception ex)
            {
                // Failure is only logged; construction continues and presenceService stays null.
                Logger.Write("CiscoIntegration : Error in status maps " + ex.Message);
                Logger.Write("CiscoIntegration : Error in status maps " + ex.InnerException);
            }
            mediaTypes = new ConversationService.MediaType[1];
            media = new ConversationService.Media[1];
            participants = new ConversationService.Participant[1];
            stringIntHandler = new StringIntHandler(ey);
            fourStringHandler = new FourStringHandler(ey);
            threeStringBoolHandler = new ThreeStringBoolHandler(ey);
            callStateHandler = new CallStateHandler(ey);
            boolHandler = new BoolHandler(ey);
            p.gs().gs(this);
            ConfigCallbackHandler.fg().fg(this);
            // Registration happens after the services and delegates exist, because
            // onConversationStarted forwards to this object as soon as its integration field is
            // non-null.
            DeviceCallbackHandler.GetInstance().SetIntegration(this);
            ConversationCallbackHandler.GetInstance().SetIntegration(this);
            b.az().az(this);
            n.gm().gm(this);
            o.gp().gp(this);
            // A due time of -1 (Timeout.Infinite) creates the timer stopped; it fires only after a
            // Change call gives it a due time, then repeats every csfConnectDelayTime
            // milliseconds.
            connectTimer = new System.Threading.Timer(new TimerCallback(ez), null, -1, csfConnectDelayTime);
            // Once started, this timer repeats every 15000 ms, that is every 15 seconds.
            pollTimer = new System.Threading.Timer(new TimerCallback(ex), null, -1, 15000);
            checkRunningTimer = new System.Threading.Timer(new TimerCallback(ey), null, -1, checkCsfRunningDelayTime);
            // Both due time and period are -1, so this timer fires once for each Change call that
            // sets a due time, and does not repeat.
            singleShotTimer = new System.Threading.Timer(new TimerCallback(fa), null, -1, -1);
            pendingItems = new List<string>();
        }
    }
}
