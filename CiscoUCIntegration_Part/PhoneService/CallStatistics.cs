namespace CiscoUCIntegration_Part.PhoneService {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base")]
    public class RTCPStatistics {
        
        private int fractionLostField;
        
        private long cumulativeLostField;
        
        private long extendedMaxField;
        
        private long jitterField;
        
        private int rttField;
        
        private int bytesSentField;
        
        private int packetsSentField;
        
        private int bytesReceivedField;
        
        private int packetsReceivedField;
        
        /// <remarks/>
        public int fractionLost {
            get {
                return this.fractionLostField;
            }
            set {
                this.fractionLostField = value;
            }
        }
        
        /// <remarks/>
        public long cumulativeLost {
            get {
                return this.cumulativeLostField;
            }
            set {
                this.cumulativeLostField = value;
            }
        }
        
        /// <remarks/>
        public long extendedMax {
            get {
                return this.extendedMaxField;
            }
            set {
                this.extendedMaxField = value;
            }
        }
        
        /// <remarks/>
        public long jitter {
            get {
                return this.jitterField;
            }
            set {
                this.jitterField = value;
            }
        }
        
        /// <remarks/>
        public int rtt {
            get {
                return this.rttField;
            }
            set {
                this.rttField = value;
            }
        }
        
        /// <remarks/>
        public int bytesSent {
            get {
                return this.bytesSentField;
            }
            set {
                this.bytesSentField = value;
            }
        }
        
        /// <remarks/>
        public int packetsSent {
            get {
                return this.packetsSentField;
            }
            set {
                this.packetsSentField = value;
            }
        }
        
        /// <remarks/>
        public int bytesReceived {
            get {
                return this.bytesReceivedField;
            }
            set {
                this.bytesReceivedField = value;
            }
        }
        
        /// <remarks/>
        public int packetsReceived {
            get {
                return this.packetsReceivedField;
            }
            set {
                this.packetsReceivedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base")]
    public class RTPStatistics {
        
        private long averageJitterField;
        
        private long maxJitterField;
        
        private long discardedPacketsField;
        
        /// <remarks/>
        public long averageJitter {
            get {
                return this.averageJitterField;
            }
            set {
                this.averageJitterField = value;
            }
        }
        
        /// <remarks/>
        public long maxJitter {
            get {
                return this.maxJitterField;
            }
            set {
                this.maxJitterField = value;
            }
        }
        
        /// <remarks/>
        public long discardedPackets {
            get {
                return this.discardedPacketsField;
            }
            set {
                this.discardedPacketsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://phone.v2.soap.uc.cisco.com/types")]
    public class VideoCallStatistics {
        
        private VideoStreamConnectionInfo transmitInfoField;
        
        private VideoStreamConnectionInfo receiveInfoField;
        
        private VideoFrameInfo frameInfoField;
        
        private RTCPStatistics rtcpStatsField;
        
        /// <remarks/>
        public VideoStreamConnectionInfo transmitInfo {
            get {
                return this.transmitInfoField;
            }
            set {
                this.transmitInfoField = value;
            }
        }
        
        /// <remarks/>
        public VideoStreamConnectionInfo receiveInfo {
            get {
                return this.receiveInfoField;
            }
            set {
                this.receiveInfoField = value;
            }
        }
        
        /// <remarks/>
        public VideoFrameInfo frameInfo {
            get {
                return this.frameInfoField;
            }
            set {
                this.frameInfoField = value;
            }
        }
        
        /// <remarks/>
        public RTCPStatistics rtcpStats {
            get {
                return this.rtcpStatsField;
            }
            set {
                this.rtcpStatsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base")]
    public class VideoFrameInfo {
        
        private int sentKeyFramesField;
        
        private int sentDeltaFramesField;
        
        private int receivedKeyFramesField;
        
        private int receivedDeltaFramesField;
        
        private int zeroEncodeFramesField;
        
        private int zeroDecodeFramesField;
        
        private int errorDecodeFramesField;
        
        /// <remarks/>
        public int sentKeyFrames {
            get {
                return this.sentKeyFramesField;
            }
            set {
                this.sentKeyFramesField = value;
            }
        }
        
        /// <remarks/>
        public int sentDeltaFrames {
            get {
                return this.sentDeltaFramesField;
            }
            set {
                this.sentDeltaFramesField = value;
            }
        }
        
        /// <remarks/>
        public int receivedKeyFrames {
            get {
                return this.receivedKeyFramesField;
            }
            set {
                this.receivedKeyFramesField = value;
            }
        }
        
        /// <remarks/>
        public int receivedDeltaFrames {
            get {
                return this.receivedDeltaFramesField;
            }
            set {
                this.receivedDeltaFramesField = value;
            }
        }
        
        /// <remarks/>
        public int zeroEncodeFrames {
            get {
                return this.zeroEncodeFramesField;
            }
            set {
                this.zeroEncodeFramesField = value;
            }
        }
        
        /// <remarks/>
        public int zeroDecodeFrames {
            get {
                return this.zeroDecodeFramesField;
            }
            set {
                this.zeroDecodeFramesField = value;
            }
        }
        
        /// <remarks/>
        public int errorDecodeFrames {
            get {
                return this.errorDecodeFramesField;
            }
            set {
                this.errorDecodeFramesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base")]
    public class VideoStreamConnectionInfo {
        
        private int callReferenceField;
        
        private string ipAddressField;
        
        private int ipPortField;
        
        private string codecField;
        
        private int codecWidthField;
        
        private int codecHeightField;
        
        private int codecBitrateField;
        
        private int codecFramerateField;
        
        private int codecLevelField;
        
        private ProfileLevel profileLevelField;
        
        private ProfileLevel negotiatedProfileLevelField;
        
        private int mtuField;
        
        private int rtpPayloadTypeField;
        
        private int dscpTOSField;
        
        /// <remarks/>
        public int callReference {
            get {
                return this.callReferenceField;
            }
            set {
                this.callReferenceField = value;
            }
        }
        
        /// <remarks/>
        public string ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        /// <remarks/>
        public int ipPort {
            get {
                return this.ipPortField;
            }
            set {
                this.ipPortField = value;
            }
        }
        
        /// <remarks/>
        public string codec {
            get {
                return this.codecField;
            }
            set {
                this.codecField = value;
            }
        }
        
        /// <remarks/>
        public int codecWidth {
            get {
                return this.codecWidthField;
            }
            set {
                this.codecWidthField = value;
            }
        }
        
        /// <remarks/>
        public int codecHeight {
            get {
                return this.codecHeightField;
            }
            set {
                this.codecHeightField = value;
            }
        }
        
        /// <remarks/>
        public int codecBitrate {
            get {
                return this.codecBitrateField;
            }
            set {
                this.codecBitrateField = value;
            }
        }
        
        /// <remarks/>
        public int codecFramerate {
            get {
                return this.codecFramerateField;
            }
            set {
                this.codecFramerateField = value;
            }
        }
        
        /// <remarks/>
        public int codecLevel {
            get {
                return this.codecLevelField;
            }
            set {
                this.codecLevelField = value;
            }
        }
        
        /// <remarks/>
        public ProfileLevel profileLevel {
            get {
                return this.profileLevelField;
            }
            set {
                this.profileLevelField = value;
            }
        }
        
        /// <remarks/>
        public ProfileLevel negotiatedProfileLevel {
            get {
                return this.negotiatedProfileLevelField;
            }
            set {
                this.negotiatedProfileLevelField = value;
            }
        }
        
        /// <remarks/>
        public int mtu {
            get {
                return this.mtuField;
            }
            set {
                this.mtuField = value;
            }
        }
        
        /// <remarks/>
        public int rtpPayloadType {
            get {
                return this.rtpPayloadTypeField;
            }
            set {
                this.rtpPayloadTypeField = value;
            }
        }
        
        /// <remarks/>
        public int dscpTOS {
            get {
                return this.dscpTOSField;
            }
            set {
                this.dscpTOSField = value;
            }
        }
    }
}
