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
    public class PolicyInfo
    {
        private string nameField;

        private bool defaultPolicyField;

        private UserSpecInfo userSpecField;

        private CardSpecInfo cardSpecField;

        private PINSpecInfo pinSpecField;

        private PasswordRulesInfo passwordRulesField;

        private string[] rolesGrantingAccessField;

        private string commentField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public string name
        {
            get => nameField;
            set => nameField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 1)]
        public bool defaultPolicy
        {
            get => defaultPolicyField;
            set => defaultPolicyField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 2)]
        public UserSpecInfo userSpec
        {
            get => userSpecField;
            set => userSpecField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 3)]
        public CardSpecInfo cardSpec
        {
            get => cardSpecField;
            set => cardSpecField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 4)]
        public PINSpecInfo pinSpec
        {
            get => pinSpecField;
            set => pinSpecField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 5)]
        public PasswordRulesInfo passwordRules
        {
            get => passwordRulesField;
            set => passwordRulesField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 6)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] rolesGrantingAccess
        {
            get => rolesGrantingAccessField;
            set => rolesGrantingAccessField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 7)]
        public string comment
        {
            get => commentField;
            set => commentField = value;
        }
    }
}
