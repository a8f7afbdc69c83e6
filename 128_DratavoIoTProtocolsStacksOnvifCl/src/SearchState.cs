namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum SearchState {
        
        Queued,
        
        Searching,
        
        Completed,
        
        Unknown,
    }

}
