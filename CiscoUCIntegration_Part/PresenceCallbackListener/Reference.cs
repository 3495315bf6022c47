namespace CiscoUCIntegration_Part.PresenceCallbackListener {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onError", WrapperNamespace="http://v2.soap.uc.cisco.com/Base", IsWrapped=true)]
    public class onError
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://v2.soap.uc.cisco.com/Base", Order=0)]
        public int sequenceNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://v2.soap.uc.cisco.com/Base", Order=1)]
        public string clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://v2.soap.uc.cisco.com/Base", Order=2)]
        public Error Error;
        
        public onError()
        {
        }
        
        public onError(int sequenceNumber, string clientId, Error Error)
        {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.Error = Error;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onPresenceSnapshot", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onPresenceSnapshot
    {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute("capabilities", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public PresenceCapability[] capabilities;
        
        [System.Xml.Serialization.XmlElementAttribute("customPresenceStates", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=3)]
        public CustomPresenceState[] customPresenceStates;
        
        [System.Xml.Serialization.XmlElementAttribute("privacyList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=4)]
        public PrivacyEntry[] privacyList;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=5)]
        public bool defaultPolicyIsAllow;
        
        public onPresenceSnapshot()
        {
        }
        
        public onPresenceSnapshot(int sequenceNumber, string clientId, PresenceCapability[] capabilities, CustomPresenceState[] customPresenceStates, PrivacyEntry[] privacyList, bool defaultPolicyIsAllow)
        {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.capabilities = capabilities;
            this.customPresenceStates = customPresenceStates;
            this.privacyList = privacyList;
            this.defaultPolicyIsAllow = defaultPolicyIsAllow;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onPrivacyListUpdated", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onPrivacyListUpdated
    {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute("PrivacyList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public PrivacyEntry[] PrivacyList;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=3)]
        public bool defaultPolicyIsAllow;
        
        public onPrivacyListUpdated()
        {
        }
        
        public onPrivacyListUpdated(int sequenceNumber, string clientId, PrivacyEntry[] PrivacyList, bool defaultPolicyIsAllow)
        {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.PrivacyList = PrivacyList;
            this.defaultPolicyIsAllow = defaultPolicyIsAllow;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onSubscriptionRequest", WrapperNamespace="http://client.presence.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onSubscriptionRequest
    {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=0)]
        public int sequenceNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=1)]
        public string clientId;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.presence.v2.soap.uc.cisco.com", Order=2)]
        public string contactId;
        
        public onSubscriptionRequest()
        {
        }
        
        public onSubscriptionRequest(int sequenceNumber, string clientId, string contactId)
        {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.contactId = contactId;
        }
    }
}
