namespace Dratavo.Connect.Protocols.Stacks.Onvif.Client {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreateProfile", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    public class CreateProfileRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        public string Name;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("Configuration")]
        public Dratavo.Connect.Protocols.Stacks.Onvif.Client.ConfigurationRef[] Configuration;
        
        public CreateProfileRequest() {
        }
        
        public CreateProfileRequest(string Name, Dratavo.Connect.Protocols.Stacks.Onvif.Client.ConfigurationRef[] Configuration) {
            this.Name = Name;
            this.Configuration = Configuration;
        }
    }
}
