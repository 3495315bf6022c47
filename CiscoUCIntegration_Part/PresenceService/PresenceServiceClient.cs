namespace CiscoUCIntegration_Part.PresenceService {
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class initializeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.initialize initialize;
        
        public initializeRequest() {
        }
        
        public initializeRequest(CiscoUCIntegration_Part.PresenceService.initialize initialize) {
            this.initialize = initialize;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class initializeResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.initializeResponse initializeResponse;
        
        public initializeResponse1() {
        }
        
        public initializeResponse1(CiscoUCIntegration_Part.PresenceService.initializeResponse initializeResponse) {
            this.initializeResponse = initializeResponse;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class respondToSubscriptionRequestRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequest respondToSubscriptionRequest;
        
        public respondToSubscriptionRequestRequest() {
        }
        
        public respondToSubscriptionRequestRequest(CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequest respondToSubscriptionRequest) {
            this.respondToSubscriptionRequest = respondToSubscriptionRequest;
        }
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class respondToSubscriptionRequestResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestResponse respondToSubscriptionRequestResponse;
        
        public respondToSubscriptionRequestResponse1() {
        }
        
        public respondToSubscriptionRequestResponse1(CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestResponse respondToSubscriptionRequestResponse) {
            this.respondToSubscriptionRequestResponse = respondToSubscriptionRequestResponse;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class setPresenceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.setPresence setPresence;
        
        public setPresenceRequest() {
        }
        
        public setPresenceRequest(CiscoUCIntegration_Part.PresenceService.setPresence setPresence) {
            this.setPresence = setPresence;
        }
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class setPresenceResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.presence.v2.soap.uc.cisco.com", Order=0)]
        public CiscoUCIntegration_Part.PresenceService.setPresenceResponse setPresenceResponse;
        
        public setPresenceResponse1() {
        }
        
        public setPresenceResponse1(CiscoUCIntegration_Part.PresenceService.setPresenceResponse setPresenceResponse) {
            this.setPresenceResponse = setPresenceResponse;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PresenceServiceClient : System.ServiceModel.ClientBase<CiscoUCIntegration_Part.PresenceService.PresenceService>, CiscoUCIntegration_Part.PresenceService.PresenceService {

        public PresenceServiceClient() {
        }

        public PresenceServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public PresenceServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public PresenceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public PresenceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.subscribeResponse CiscoUCIntegration_Part.PresenceService.PresenceService.subscribe(CiscoUCIntegration_Part.PresenceService.subscribeRequest request) {
            return base.Channel.subscribe(request);
        }

        public void subscribe(string clientId) {
            CiscoUCIntegration_Part.PresenceService.subscribeRequest inValue = new CiscoUCIntegration_Part.PresenceService.subscribeRequest();
            inValue.clientId = clientId;
            CiscoUCIntegration_Part.PresenceService.subscribeResponse retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).subscribe(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.unsubscribeResponse CiscoUCIntegration_Part.PresenceService.PresenceService.unsubscribe(CiscoUCIntegration_Part.PresenceService.unsubscribeRequest request) {
            return base.Channel.unsubscribe(request);
        }

        public void unsubscribe(string clientId) {
            CiscoUCIntegration_Part.PresenceService.unsubscribeRequest inValue = new CiscoUCIntegration_Part.PresenceService.unsubscribeRequest();
            inValue.clientId = clientId;
            CiscoUCIntegration_Part.PresenceService.unsubscribeResponse retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).unsubscribe(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.initializeResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.initialize(CiscoUCIntegration_Part.PresenceService.initializeRequest request) {
            return base.Channel.initialize(request);
        }

        public CiscoUCIntegration_Part.PresenceService.initializeResponse initialize(CiscoUCIntegration_Part.PresenceService.initialize initialize1) {
            CiscoUCIntegration_Part.PresenceService.initializeRequest inValue = new CiscoUCIntegration_Part.PresenceService.initializeRequest();
            inValue.initialize = initialize1;
            CiscoUCIntegration_Part.PresenceService.initializeResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).initialize(inValue);
            return retVal.initializeResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.createCustomPresenceState(CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateRequest request) {
            return base.Channel.createCustomPresenceState(request);
        }

        public CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateResponse createCustomPresenceState(CiscoUCIntegration_Part.PresenceService.createCustomPresenceState createCustomPresenceState1) {
            CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateRequest inValue = new CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateRequest();
            inValue.createCustomPresenceState = createCustomPresenceState1;
            CiscoUCIntegration_Part.PresenceService.createCustomPresenceStateResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).createCustomPresenceState(inValue);
            return retVal.createCustomPresenceStateResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.clearToDerivedPresence(CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceRequest request) {
            return base.Channel.clearToDerivedPresence(request);
        }

        public CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceResponse clearToDerivedPresence(CiscoUCIntegration_Part.PresenceService.clearToDerivedPresence clearToDerivedPresence1) {
            CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceRequest inValue = new CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceRequest();
            inValue.clearToDerivedPresence = clearToDerivedPresence1;
            CiscoUCIntegration_Part.PresenceService.clearToDerivedPresenceResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).clearToDerivedPresence(inValue);
            return retVal.clearToDerivedPresenceResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.setPresenceResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.setPresence(CiscoUCIntegration_Part.PresenceService.setPresenceRequest request) {
            return base.Channel.setPresence(request);
        }

        public CiscoUCIntegration_Part.PresenceService.setPresenceResponse setPresence(CiscoUCIntegration_Part.PresenceService.setPresence setPresence1) {
            CiscoUCIntegration_Part.PresenceService.setPresenceRequest inValue = new CiscoUCIntegration_Part.PresenceService.setPresenceRequest();
            inValue.setPresence = setPresence1;
            CiscoUCIntegration_Part.PresenceService.setPresenceResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).setPresence(inValue);
            return retVal.setPresenceResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.setPrivacyListResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.setPrivacyList(CiscoUCIntegration_Part.PresenceService.setPrivacyListRequest request) {
            return base.Channel.setPrivacyList(request);
        }

        public CiscoUCIntegration_Part.PresenceService.setPrivacyListResponse setPrivacyList(CiscoUCIntegration_Part.PresenceService.setPrivacyList setPrivacyList1) {
            CiscoUCIntegration_Part.PresenceService.setPrivacyListRequest inValue = new CiscoUCIntegration_Part.PresenceService.setPrivacyListRequest();
            inValue.setPrivacyList = setPrivacyList1;
            CiscoUCIntegration_Part.PresenceService.setPrivacyListResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).setPrivacyList(inValue);
            return retVal.setPrivacyListResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestResponse1 CiscoUCIntegration_Part.PresenceService.PresenceService.respondToSubscriptionRequest(CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestRequest request) {
            return base.Channel.respondToSubscriptionRequest(request);
        }

        public CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestResponse respondToSubscriptionRequest(CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequest respondToSubscriptionRequest1) {
            CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestRequest inValue = new CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestRequest();
            inValue.respondToSubscriptionRequest = respondToSubscriptionRequest1;
            CiscoUCIntegration_Part.PresenceService.respondToSubscriptionRequestResponse1 retVal = ((CiscoUCIntegration_Part.PresenceService.PresenceService)(this)).respondToSubscriptionRequest(inValue);
            return retVal.respondToSubscriptionRequestResponse;
        }
    }
}
