/*
 * Holds Newtonsoft.Json data shapes and string constants for the softphone's JSON protocol.
 * ApiWrapper deserializes each WebSocket message into EventsNotification, switches on
 * Notification.Event against EventNotificationConstants, and reads values out of the Parameters
 * hashtable using the key names in ApiConstants. ApiEventType members are sent by name, not by
 * number, when subscribing, e.g. nameof(ApiEventType.Calls) yields "Calls". ConnectionInfo,
 * Settings and the audio device tags describe further message shapes.
 */
using Newtonsoft.Json;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    /// <summary>
    /// helper class to parse json messages
    /// </summary>
    public class MessageParser
    {
        /// <summary>
        /// Connection info json object related classes
        /// </summary>
        public class ConnectionInfo
        {
            /// <summary>
            /// JsonProperty maps the JSON key to the C# name, so a property can be renamed freely,
            /// but changing the attribute string changes the wire format.
            /// </summary>
            [JsonProperty("uuid")]
            public string UUID { get; set; }
            [JsonProperty("version")]
            public string Version { get; set; }
            /// <summary>
            /// A missing usb_headset key leaves UsbHeadset at its default of false after
            /// deserialization.
            /// </summary>
            [JsonProperty("usb_headset")]
            public bool UsbHeadset { get; set; }
            [JsonProperty("localized_strings")]
            public Localization Localization { get; set; }
        }

        /// <summary>
        /// Only the "en" entry is mapped; other language keys in the same object are ignored under
        /// Newtonsoft.Json's default settings.
        /// </summary>
        public class Localization
        {
            [JsonProperty("en")]
            public Details Details { get; set; }
        }

        /// <summary>
        /// JSON names differ from the property names here: name becomes AddInName and vendor
        /// becomes VendorName.
        /// </summary>
        public class Details
        {
            [JsonProperty("name")]
            public string AddInName { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("vendor")]
            public string VendorName { get; set; }
        }

        /// <summary>
        /// Wraps a single setting object found under the "setting" key.
        /// </summary>
        public class Settings
        {
            [JsonProperty("setting")]
            public SettingValues SettingValues { get; set; }
        }

        /// <summary>
        /// A setting is a plain key/value pair of strings.
        /// </summary>
        public class SettingValues
        {
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// Events json object classes
        /// </summary>
        public class EventsNotification
        {
            /// <summary>
            /// A message without a top-level notification key, such as a command response whose top
            /// key is request, leaves Notification null, and ApiWrapper ignores it.
            /// </summary>
            [JsonProperty("notification")]
            public Notification Notification { get; set; }

        }
        /// <summary>
        /// Event notification json object classes 
        /// </summary>
        public class Notification
        {
            /// <summary>
            /// Matched in a C# string switch, which is case-sensitive, so "registration" must
            /// arrive lowercase while "CallState" must keep its mixed case.
            /// </summary>
            [JsonProperty("event")]
            public string Event { get; set; }
            /// <summary>
            /// Parameters stay an untyped Hashtable, so each handler casts by key: booleans are
            /// unboxed directly, while contact_id goes through Convert.ToUInt32.
            /// </summary>
            [JsonProperty("parameters")]
            public System.Collections.Hashtable Parameters { get; set; }

        }

        /// <summary>
        /// Events subscription possibilities
        /// </summary>
        public enum ApiEventType
        {
            /// <summary>
            /// UnknownEventType = 0 is the default value of an unassigned ApiEventType.
            /// </summary>
            UnknownEventType = 0,
            /// <summary>
            /// Calls is the group ApiWrapper.SubscribeCallEvents requests, producing the command
            /// SubscribeEvents&amp;events=Calls.
            /// </summary>
            Calls = 1,
            PresenceChanges = 2,
            ContactChanges = 3,
            GroupChanges = 4,
            Voicemail = 5,
            LanguageChange = 6,
            InstantMessages = 7,
            Settings = 8,
            WebTab = 9,
        }

        /// <summary>
        /// Events json object constants
        /// </summary>
        public class EventNotificationConstants
        {
            /// <summary>
            /// Only Registration, CallState, CallMuteState, NewCall and SignedOut have cases in
            /// ApiWrapper.ParseIncomingMessage; any other event name falls to the default branch
            /// and is dropped.
            /// </summary>
            public const string Registration = "registration";
            public const string ApiVersion = "APIVersion";
            public const string ContactProperties = "ContactProperties";
            public const string GroupDetails = "GroupDetails";
            public const string ContactRemoved = "ContactRemoved";
            public const string GroupRemoved = "GroupRemoved";
            public const string SubscribedEvents = "SubscribedEvents";
            public const string SessionCapabilities = "SessionCapabilities";
            public const string SignedOut = "SignedOut";
            public const string Presence = "Presence";
            public const string NewCall = "NewCall";
            public const string CallState = "CallState";
            public const string CallMuteState = "CallMuteState";
            public const string VoicemailDetails = "VoicemailDetails";
            public const string ApplicationLanguage = "ApplicationLanguage";
            public const string NewInstantMessage = "NewInstantMessage";
            public const string ApplicationData = "ApplicationData";
            public const string MyRoomInfo = "MyRoomInfo";
            public const string ClearLogs = "ClearLogs";
            public const string UcVersion = "UCVersion";
            public const string ApplicationSettings = "ApplicationSettings";
            public const string WebTab = "WebTab";
        }

        /// <summary>
        /// create mpdu json object parser constants
        /// </summary>
        public class ApiConstants
        {
            /// <summary>
            /// Registration status constants
            /// </summary>
            public class RegistrationStatus
            {
                /// <summary>
                /// Key of the boolean in a registration notification; ApiWrapper casts it to bool
                /// and raises OnRegistrationStatusChange.
                /// </summary>
                public const string Accepted = "accepted";
            }

            /// <summary>
            /// CallMuteState constants
            /// </summary>
            public class CallMuteStateStatus
            {
                /// <summary>
                /// Key read from a CallMuteState notification; its bool is forwarded as
                /// OnCallMuteStatusEventArgs.Mute.
                /// </summary>
                public const string Muted = "muted";
            }

            /// <summary>
            /// Call state constants
            /// </summary>
            public class CallStateStatus
            {
                /// <summary>
                /// ApiWrapper reads all five keys from a CallState notification and raises
                /// OnCallStatusChange with the contact id, direction, state and address.
                /// </summary>
                public const string Address = "address";
                public const string ContactId = "contact_id";
                public const string Direction = "direction";
                public const string State = "state";
                public const string Type = "type";
            }
            /// <summary>
            /// New call state constants
            /// </summary>
            public class NewCallStatus
            {
                /// <summary>
                /// A NewCall notification has no state key, which is why OnNewCallStatusEventArgs
                /// carries no State.
                /// </summary>
                public const string Address = "address";
                public const string Type = "type";
                public const string ContactId = "contact_id";
                public const string Direction = "direction";
            }
            /// <summary>
            /// set of high level tags from api when requesting audio settings
            /// </summary>
            /// /// if there are/will be multiple audio input/output devices, this becomes critical on how to select the given device
            public class AudioDevice
            {
                /// <summary>
                /// nameof makes each value equal to its own member name, e.g. HeadsetInputDevices
                /// is the string "HeadsetInputDevices".
                /// </summary>
                public const string HeadsetInputDevices = nameof(HeadsetInputDevices);
                public const string HeadsetOutputDevices = nameof(HeadsetOutputDevices);
                public const string SpeakerInputDevices = nameof(SpeakerInputDevices);
                public const string SpeakerOutputDevices = nameof(SpeakerOutputDevices);
            }
        }

        /// <summary>
        /// Constants for the call state
        /// </summary>
        public class CallState
        {
            /// <summary>
            /// Lowercase wire strings for the state parameter; onhold and onholdbypeer are separate
            /// values, and this nested class is a different type from the CallState enum of the
            /// outer namespace.
            /// </summary>
            public const string Ringing = "ringing";
            public const string Open = "open";
            public const string Closed = "closed";
            public const string Onhold = "onhold";
            public const string Onholdbypeer = "onholdbypeer";
        }


        /// <summary>
        /// terms used by api for flow of a call i.e incoming call, outgoing call
        /// </summary>
        public class NewCallDirection
        {
            /// <summary>
            /// Lowercase values of the direction parameter in NewCall and CallState notifications.
            /// </summary>
            public const string Incoming = "incoming";
            public const string Outgoing = "outgoing";
        }
    }
}
