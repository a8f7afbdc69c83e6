using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Dratavo.CertificateManagement.Implementation.Interop
{
    [GeneratedCode("svcutil", "4.0.30319.1")]
    [Serializable]
    [XmlType(Namespace="urn:entrust.com:ig:adminV8:wsdl")]
    public enum ActivationExpiryCode
    {
        NOTSET,
        ACTIVATED,
        USEPOLICY,
        NUMDAYS
    }
}
