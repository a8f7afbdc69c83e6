using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Dratavo.CertificateManagement.Implementation.Interop
{
    [GeneratedCode("svcutil", "4.0.30319.1")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
    public class RoleGetCallParms
    {
        private string roleNameField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public string roleName
        {
            get => roleNameField;
            set => roleNameField = value;
        }
    }
}
