/*
 * Defines the SOAP message contracts for an ONVIF media CreateProfile call in the ver20 media
 * namespace: the request wraps a profile name and a list of configuration references in a
 * CreateProfile element, and the response wraps the returned token in CreateProfileResponse. Each
 * class has an empty constructor and one that fills every body field, and the Order values fix the
 * element sequence inside each wrapper.
 */
namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreateProfile", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    public class CreateProfileRequest {
        
        /// <summary>
        /// Order 0 puts Name first in the body, ahead of any Configuration elements.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        public string Name;
        
        /// <summary>
        /// Under XmlSerializer, each array item is written as its own repeated Configuration
        /// element, with no enclosing array element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("Configuration")]
        public ConfigurationRef[] Configuration;
        
        public CreateProfileRequest() {
        }
        
        public CreateProfileRequest(string Name, ConfigurationRef[] Configuration) {
            this.Name = Name;
            this.Configuration = Configuration;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreateProfileResponse", WrapperNamespace="http://www.onvif.org/ver20/media/wsdl", IsWrapped=true)]
    public class CreateProfileResponse {
        
        /// <summary>
        /// Token is the only body member of the reply.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl", Order=0)]
        public string Token;
        
        public CreateProfileResponse() {
        }
        
        public CreateProfileResponse(string Token) {
            this.Token = Token;
        }
    }
}
