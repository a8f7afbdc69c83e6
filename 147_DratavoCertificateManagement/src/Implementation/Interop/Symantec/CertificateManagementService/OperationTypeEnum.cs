namespace Dratavo.CertificateManagement.Implementation.Interop.Symantec.CertificateManagementService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.7.2102.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://schemas.verisign.com/pkiservices/2009/07/management")]
    public enum OperationTypeEnum {
        
        /// <remarks/>
        Revoke,
        
        /// <remarks/>
        Suspend,
        
        /// <remarks/>
        Resume,
    }
}
