namespace CiscoUCIntegration_Part.ConversationCallbackListener
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="onParticipantRemoved", WrapperNamespace="http://client.conversation.v2.soap.uc.cisco.com", IsWrapped=true)]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public class onParticipantRemoved
    {
        
        [MessageBodyMemberAttribute(Namespace="http://client.conversation.v2.soap.uc.cisco.com", Order=0)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int sequenceNumber;
        
        [MessageBodyMemberAttribute(Namespace="http://client.conversation.v2.soap.uc.cisco.com", Order=1)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientId;
        
        [MessageBodyMemberAttribute(Namespace="http://client.conversation.v2.soap.uc.cisco.com", Order=2)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string conversationId;
        
        [MessageBodyMemberAttribute(Namespace="http://client.conversation.v2.soap.uc.cisco.com", Order=3)]
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string participantId;
        
        public onParticipantRemoved()
        {
        }
        
        public onParticipantRemoved(int sequenceNumber, string clientId, string conversationId, string participantId)
        {
            this.sequenceNumber = sequenceNumber;
            this.clientId = clientId;
            this.conversationId = conversationId;
            this.participantId = participantId;
        }
    }
}
