namespace CiscoUCIntegration_Part.PresenceCallbackListener {
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base", AnonymousType=true)]
    public class Error : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int codeField;

        private ErrorDetail[] detailsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
                this.RaisePropertyChanged("code");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("details", Order=1)]
        public ErrorDetail[] details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
                this.RaisePropertyChanged("details");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://v2.soap.uc.cisco.com/Base")]
    public class ErrorDetail : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string keyField;

        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
                this.RaisePropertyChanged("key");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
                this.RaisePropertyChanged("value");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://presence.v2.soap.uc.cisco.com/types")]
    public class Presence : object, System.ComponentModel.INotifyPropertyChanged {
        
        private PresenceDetails presenceDetailsField;
        
        private DNDState phoneDndStateField;
        
        private bool hasPhoneField;
        
        private IMState instantMessagingStateField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public PresenceDetails presenceDetails {
            get {
                return this.presenceDetailsField;
            }
            set {
                this.presenceDetailsField = value;
                this.RaisePropertyChanged("presenceDetails");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public DNDState phoneDndState {
            get {
                return this.phoneDndStateField;
            }
            set {
                this.phoneDndStateField = value;
                this.RaisePropertyChanged("phoneDndState");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool hasPhone {
            get {
                return this.hasPhoneField;
            }
            set {
                this.hasPhoneField = value;
                this.RaisePropertyChanged("hasPhone");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public IMState instantMessagingState {
            get {
                return this.instantMessagingStateField;
            }
            set {
                this.instantMessagingStateField = value;
                this.RaisePropertyChanged("instantMessagingState");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://presence.v2.soap.uc.cisco.com/types")]
    public class CustomPresenceState : object, System.ComponentModel.INotifyPropertyChanged {

        private string customPresenceStateIdField;

        private PresenceState stateField;

        private string messageField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string customPresenceStateId {
            get {
                return this.customPresenceStateIdField;
            }
            set {
                this.customPresenceStateIdField = value;
                this.RaisePropertyChanged("customPresenceStateId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public PresenceState state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
                this.RaisePropertyChanged("state");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onDerivedPresenceUpdated", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onDerivedPresenceUpdated {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public Presence presence;
        
        public onDerivedPresenceUpdated() {
        }
        
        public onDerivedPresenceUpdated(int sequenceNumber, string clientId, Presence presence) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.presence = presence;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onCapabilitiesUpdated", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onCapabilitiesUpdated {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute("capabilities", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public PresenceCapability[] capabilities;
        
        public onCapabilitiesUpdated() {
        }
        
        public onCapabilitiesUpdated(int sequenceNumber, string clientId, PresenceCapability[] capabilities) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.capabilities = capabilities;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onCustomPresenceStatesUpdated", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onCustomPresenceStatesUpdated {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute("customPresenceStates", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public CustomPresenceState[] customPresenceStates;
        
        public onCustomPresenceStatesUpdated() {
        }
        
        public onCustomPresenceStatesUpdated(int sequenceNumber, string clientId, CustomPresenceState[] customPresenceStates) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.customPresenceStates = customPresenceStates;
        }
    }
}
