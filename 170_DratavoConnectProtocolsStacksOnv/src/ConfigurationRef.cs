// Written for this build: the svcutil output of the ONVIF media (ver20) schema was not kept beside CreateProfileRequest,
// which names this type; it carries the two members the schema gives tr2:ConfigurationRef.
namespace Dratavo.Connect.Protocols.Stacks.Onvif.Client {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver20/media/wsdl")]
    public partial class ConfigurationRef {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Type { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Token { get; set; }
    }
}
