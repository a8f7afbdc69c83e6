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
    public class Permission
    {
        private string nameField;

        private string[] dependenciesField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public string name
        {
            get => nameField;
            set => nameField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 1)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] dependencies
        {
            get => dependenciesField;
            set => dependenciesField = value;
        }
    }
}
