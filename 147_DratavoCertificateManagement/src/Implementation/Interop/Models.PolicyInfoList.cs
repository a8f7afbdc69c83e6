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
    public class PolicyInfoList
    {
        private PolicyInfo[] policyInfoField;

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public PolicyInfo[] policyInfo
        {
            get => policyInfoField;
            set => policyInfoField = value;
        }
    }
}
