namespace CiscoUCIntegration_Part.AudioCallbackListener {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onAudioSnapshot", WrapperNamespace="http://client.audio.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onAudioSnapshot {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int sequenceNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AudioSettings audioSettings;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute("capabilities", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AudioCapability[] capabilities;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute("inputDevices", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AudioDevice[] inputDevices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute("outputDevices", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AudioDevice[] outputDevices;
        
        public onAudioSnapshot() {
        }
        
        public onAudioSnapshot(int sequenceNumber, string clientId, AudioSettings audioSettings, AudioCapability[] capabilities, AudioDevice[] inputDevices, AudioDevice[] outputDevices) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.audioSettings = audioSettings;
            this.capabilities = capabilities;
            this.inputDevices = inputDevices;
            this.outputDevices = outputDevices;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onCapabilitiesUpdated", WrapperNamespace="http://client.audio.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onCapabilitiesUpdated {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int sequenceNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("capabilities", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AudioCapability[] capabilities;
        
        public onCapabilitiesUpdated() {
        }
        
        public onCapabilitiesUpdated(int sequenceNumber, string clientId, AudioCapability[] capabilities) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.capabilities = capabilities;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onCurrentInputVolumeUpdated", WrapperNamespace="http://client.audio.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onCurrentInputVolumeUpdated {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int sequenceNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int volumeLevel;
        
        public onCurrentInputVolumeUpdated() {
        }
        
        public onCurrentInputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.volumeLevel = volumeLevel;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="onCurrentOutputVolumeUpdated", WrapperNamespace="http://client.audio.v2.soap.uc.cisco.com", IsWrapped=true)]
    public class onCurrentOutputVolumeUpdated {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int sequenceNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://client.audio.v2.soap.uc.cisco.com", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int volumeLevel;
        
        public onCurrentOutputVolumeUpdated() {
        }
        
        public onCurrentOutputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.volumeLevel = volumeLevel;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AudioCallbackListenerClient : System.ServiceModel.ClientBase<AudioCallbackListener>, AudioCallbackListener {
        
        public AudioCallbackListenerClient() {
        }
        
        public AudioCallbackListenerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AudioCallbackListenerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AudioCallbackListenerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AudioCallbackListenerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onError(onError request) {
            base.Channel.onError(request);
        }
        
        public void onError(int sequenceNumber, string clientId, Error Error) {
            onError inValue = new onError();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.Error = Error;
            ((AudioCallbackListener)(this)).onError(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onAudioSnapshot(onAudioSnapshot request) {
            base.Channel.onAudioSnapshot(request);
        }
        
        public void onAudioSnapshot(int sequenceNumber, string clientId, AudioSettings audioSettings, AudioCapability[] capabilities, AudioDevice[] inputDevices, AudioDevice[] outputDevices) {
            onAudioSnapshot inValue = new onAudioSnapshot();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.audioSettings = audioSettings;
            inValue.capabilities = capabilities;
            inValue.inputDevices = inputDevices;
            inValue.outputDevices = outputDevices;
            ((AudioCallbackListener)(this)).onAudioSnapshot(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onCurrentInputVolumeUpdated(onCurrentInputVolumeUpdated request) {
            base.Channel.onCurrentInputVolumeUpdated(request);
        }
        
        public void onCurrentInputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            onCurrentInputVolumeUpdated inValue = new onCurrentInputVolumeUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.volumeLevel = volumeLevel;
            ((AudioCallbackListener)(this)).onCurrentInputVolumeUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onDefaultInputVolumeUpdated(onDefaultInputVolumeUpdated request) {
            base.Channel.onDefaultInputVolumeUpdated(request);
        }
        
        public void onDefaultInputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            onDefaultInputVolumeUpdated inValue = new onDefaultInputVolumeUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.volumeLevel = volumeLevel;
            ((AudioCallbackListener)(this)).onDefaultInputVolumeUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onCurrentOutputVolumeUpdated(onCurrentOutputVolumeUpdated request) {
            base.Channel.onCurrentOutputVolumeUpdated(request);
        }
        
        public void onCurrentOutputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            onCurrentOutputVolumeUpdated inValue = new onCurrentOutputVolumeUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.volumeLevel = volumeLevel;
            ((AudioCallbackListener)(this)).onCurrentOutputVolumeUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onDefaultOutputVolumeUpdated(onDefaultOutputVolumeUpdated request) {
            base.Channel.onDefaultOutputVolumeUpdated(request);
        }
        
        public void onDefaultOutputVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            onDefaultOutputVolumeUpdated inValue = new onDefaultOutputVolumeUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.volumeLevel = volumeLevel;
            ((AudioCallbackListener)(this)).onDefaultOutputVolumeUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onRingerVolumeUpdated(onRingerVolumeUpdated request) {
            base.Channel.onRingerVolumeUpdated(request);
        }
        
        public void onRingerVolumeUpdated(int sequenceNumber, string clientId, int volumeLevel) {
            onRingerVolumeUpdated inValue = new onRingerVolumeUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.volumeLevel = volumeLevel;
            ((AudioCallbackListener)(this)).onRingerVolumeUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onInputDeviceUpdated(onInputDeviceUpdated request) {
            base.Channel.onInputDeviceUpdated(request);
        }
        
        public void onInputDeviceUpdated(int sequenceNumber, string clientId, AudioDevice inputDevice) {
            onInputDeviceUpdated inValue = new onInputDeviceUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.inputDevice = inputDevice;
            ((AudioCallbackListener)(this)).onInputDeviceUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onOutputDeviceUpdated(onOutputDeviceUpdated request) {
            base.Channel.onOutputDeviceUpdated(request);
        }
        
        public void onOutputDeviceUpdated(int sequenceNumber, string clientId, AudioDevice outputDevice) {
            onOutputDeviceUpdated inValue = new onOutputDeviceUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.outputDevice = outputDevice;
            ((AudioCallbackListener)(this)).onOutputDeviceUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onRingerDeviceUpdated(onRingerDeviceUpdated request) {
            base.Channel.onRingerDeviceUpdated(request);
        }
        
        public void onRingerDeviceUpdated(int sequenceNumber, string clientId, AudioDevice ringerDevice) {
            onRingerDeviceUpdated inValue = new onRingerDeviceUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.ringerDevice = ringerDevice;
            ((AudioCallbackListener)(this)).onRingerDeviceUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onMuteStateUpdated(onMuteStateUpdated request) {
            base.Channel.onMuteStateUpdated(request);
        }
        
        public void onMuteStateUpdated(int sequenceNumber, string clientId, bool isMuted) {
            onMuteStateUpdated inValue = new onMuteStateUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.isMuted = isMuted;
            ((AudioCallbackListener)(this)).onMuteStateUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onCapabilitiesUpdated(onCapabilitiesUpdated request) {
            base.Channel.onCapabilitiesUpdated(request);
        }
        
        public void onCapabilitiesUpdated(int sequenceNumber, string clientId, AudioCapability[] capabilities) {
            onCapabilitiesUpdated inValue = new onCapabilitiesUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.capabilities = capabilities;
            ((AudioCallbackListener)(this)).onCapabilitiesUpdated(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onDevicePluggedIn(onDevicePluggedIn request) {
            base.Channel.onDevicePluggedIn(request);
        }
        
        public void onDevicePluggedIn(int sequenceNumber, string clientId, AudioDevice device) {
            onDevicePluggedIn inValue = new onDevicePluggedIn();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.device = device;
            ((AudioCallbackListener)(this)).onDevicePluggedIn(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onDeviceUnplugged(onDeviceUnplugged request) {
            base.Channel.onDeviceUnplugged(request);
        }
        
        public void onDeviceUnplugged(int sequenceNumber, string clientId, AudioDevice device) {
            onDeviceUnplugged inValue = new onDeviceUnplugged();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.device = device;
            ((AudioCallbackListener)(this)).onDeviceUnplugged(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onInputDeviceRemoved(onInputDeviceRemoved request) {
            base.Channel.onInputDeviceRemoved(request);
        }
        
        public void onInputDeviceRemoved(int sequenceNumber, string clientId, AudioDevice device) {
            onInputDeviceRemoved inValue = new onInputDeviceRemoved();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.device = device;
            ((AudioCallbackListener)(this)).onInputDeviceRemoved(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onOutputDeviceRemoved(onOutputDeviceRemoved request) {
            base.Channel.onOutputDeviceRemoved(request);
        }
        
        public void onOutputDeviceRemoved(int sequenceNumber, string clientId, AudioDevice device) {
            onOutputDeviceRemoved inValue = new onOutputDeviceRemoved();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.device = device;
            ((AudioCallbackListener)(this)).onOutputDeviceRemoved(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void AudioCallbackListener.onDeadConnectionStateUpdated(onDeadConnectionStateUpdated request) {
            base.Channel.onDeadConnectionStateUpdated(request);
        }
        
        public void onDeadConnectionStateUpdated(int sequenceNumber, string clientId, int callId) {
            onDeadConnectionStateUpdated inValue = new onDeadConnectionStateUpdated();
            inValue.sequenceNumber = sequenceNumber;
            inValue.clientId = clientId;
            inValue.callId = callId;
            ((AudioCallbackListener)(this)).onDeadConnectionStateUpdated(inValue);
        }
    }
}
