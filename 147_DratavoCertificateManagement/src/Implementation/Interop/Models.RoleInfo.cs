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
    public class RoleInfo
    {
        private string nameField;

        private bool systemRoleField;

        private bool allPermissionsField;

        private string[] permissionsField;

        private bool allPoliciesField;

        private string[] policyListField;

        private bool allGroupsField;

        private bool ownGroupField;

        private string[] groupListField;

        private bool allRolesField;

        private string[] roleListField;

        private bool allSmartCredentialDefinitionsField;

        private string[] smartCredentialDefinitionListField;

        private bool allSmartCredentialPrintModulesField;

        private string[] smartCredentialPrintModuleListField;

        private string[] rolesGrantingAccessField;

        private string commentField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 0)]
        public string name
        {
            get => nameField;
            set => nameField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 1)]
        public bool systemRole
        {
            get => systemRoleField;
            set => systemRoleField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 2)]
        public bool allPermissions
        {
            get => allPermissionsField;
            set => allPermissionsField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 3)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] permissions
        {
            get => permissionsField;
            set => permissionsField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 4)]
        public bool allPolicies
        {
            get => allPoliciesField;
            set => allPoliciesField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 5)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] policyList
        {
            get => policyListField;
            set => policyListField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 6)]
        public bool allGroups
        {
            get => allGroupsField;
            set => allGroupsField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 7)]
        public bool ownGroup
        {
            get => ownGroupField;
            set => ownGroupField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 8)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] groupList
        {
            get => groupListField;
            set => groupListField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 9)]
        public bool allRoles
        {
            get => allRolesField;
            set => allRolesField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 10)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] roleList
        {
            get => roleListField;
            set => roleListField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 11)]
        public bool allSmartCredentialDefinitions
        {
            get => allSmartCredentialDefinitionsField;
            set => allSmartCredentialDefinitionsField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 12)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] SmartCredentialDefinitionList
        {
            get => smartCredentialDefinitionListField;
            set => smartCredentialDefinitionListField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 13)]
        public bool allSmartCredentialPrintModules
        {
            get => allSmartCredentialPrintModulesField;
            set => allSmartCredentialPrintModulesField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 14)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] SmartCredentialPrintModuleList
        {
            get => smartCredentialPrintModuleListField;
            set => smartCredentialPrintModuleListField = value;
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 15)]
        [XmlArrayItem("item", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] rolesGrantingAccess
        {
            get => rolesGrantingAccessField;
            set => rolesGrantingAccessField = value;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 16)]
        public string comment
        {
            get => commentField;
            set => commentField = value;
        }
    }
}
