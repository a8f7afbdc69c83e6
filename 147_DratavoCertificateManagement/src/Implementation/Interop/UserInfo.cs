using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

#pragma warning disable CS1591

namespace Dratavo.CertificateManagement.Implementation.Interop
{
    [GeneratedCode("svcutil", "4.0.30319.1")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace="urn:entrust.com:ig:adminV8:wsdl")]
    public class UserInfo
    {
        private string useridField;
        private string userNameField;
        private string groupField;
        private string partitionField;
        private string userNumberField;
        private string originalIdField;
        private string repositoryField;
        private ContactInfo[] contactInfoListField;
        private string[] aliasesField;
        private string fullNameField;
        private string fullNameInRepositoryField;
        private string localeField;
        private bool badDataField;
        private int failureCountField;
        private System.Nullable<System.DateTime> lockoutDateField;
        private AuthenticatorLockout[] authenticatorLockoutsField;
        private AuthenticationInfo lastAuthField;
        private AuthenticationInfo lastFailedAuthField;
        private bool disabledInRepositoryField;
        private bool expiredInRepositoryField;
        private SharedSecret[] sharedSecretsField;
        private NameValue[] qaSecretsField;
        private NameValue[] authenticationSecretsField;
        private MachineSecretInfo[] machineSecretsField;
        private UserPINInfo pINField;
        private UserOTPInfo[] oTPsField;
        private bool oTPAllowedField;
        private bool usePolicyForOTPDeliveryEnabledField;
        private System.Nullable<bool> oTPDeliveryEnabledField;
        private UserPVNInfo pVNField;
        private UserPasswordInfo passwordField;
        private ActivationInfo activationInfoField;
        private UserCardInfo[] cardsField;
        private UserTokenInfo[] tokensField;
        private UserCertificateInfo[] certificatesField;
        private UserFederationInfo[] federationsField;
        private UserDigitalIdInfo[] digitalIdsField;
        private UserSmartCredentialInfo[] smartCredentialsField;
        private System.Nullable<UserState> userStateField;
        private string suspendReasonField;
        private string[] rolesField;
        private UserLocation[] userLocationsField;
        private bool usePolicyForMaxLocationHistorySizeField;
        private System.Nullable<int> maxLocationHistorySizeField;
        private bool usePolicyForCheckVelocityField;
        private System.Nullable<bool> checkVelocityField;
        private bool usePolicyForCheckIPAddressInLocationHistoryField;
        private System.Nullable<bool> checkIPAddressInLocationHistoryField;
        private bool usePolicyForExpectedLocationsField;
        private ExpectedLocation[] expectedLocationsField;
        private string[] rolesGrantingAccessField;
        private string commentsField;
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string Userid
        {
            get
            {
                return this.useridField;
            }
            set
            {
                this.useridField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string UserName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string Group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=3)]
        public string Partition
        {
            get
            {
                return this.partitionField;
            }
            set
            {
                this.partitionField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer", Order=4)]
        public string UserNumber
        {
            get
            {
                return this.userNumberField;
            }
            set
            {
                this.userNumberField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public string OriginalId
        {
            get
            {
                return this.originalIdField;
            }
            set
            {
                this.originalIdField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public string Repository
        {
            get
            {
                return this.repositoryField;
            }
            set
            {
                this.repositoryField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=7)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ContactInfo[] ContactInfoList
        {
            get
            {
                return this.contactInfoListField;
            }
            set
            {
                this.contactInfoListField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=8)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public string[] Aliases
        {
            get
            {
                return this.aliasesField;
            }
            set
            {
                this.aliasesField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=9)]
        public string FullName
        {
            get
            {
                return this.fullNameField;
            }
            set
            {
                this.fullNameField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=10)]
        public string FullNameInRepository
        {
            get
            {
                return this.fullNameInRepositoryField;
            }
            set
            {
                this.fullNameInRepositoryField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=11)]
        public string Locale
        {
            get
            {
                return this.localeField;
            }
            set
            {
                this.localeField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
        public bool BadData
        {
            get
            {
                return this.badDataField;
            }
            set
            {
                this.badDataField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=13)]
        public int FailureCount
        {
            get
            {
                return this.failureCountField;
            }
            set
            {
                this.failureCountField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true, Order = 14)]
        public System.Nullable<System.DateTime> LockoutDate
        {
            get
            {
                return this.lockoutDateField;
            }
            set
            {
                this.lockoutDateField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=15)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public AuthenticatorLockout[] AuthenticatorLockouts
        {
            get
            {
                return this.authenticatorLockoutsField;
            }
            set
            {
                this.authenticatorLockoutsField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=16)]
        public AuthenticationInfo LastAuth
        {
            get
            {
                return this.lastAuthField;
            }
            set
            {
                this.lastAuthField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=17)]
        public AuthenticationInfo LastFailedAuth
        {
            get
            {
                return this.lastFailedAuthField;
            }
            set
            {
                this.lastFailedAuthField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=18)]
        public bool DisabledInRepository
        {
            get
            {
                return this.disabledInRepositoryField;
            }
            set
            {
                this.disabledInRepositoryField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=19)]
        public bool ExpiredInRepository
        {
            get
            {
                return this.expiredInRepositoryField;
            }
            set
            {
                this.expiredInRepositoryField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=20)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public SharedSecret[] SharedSecrets
        {
            get
            {
                return this.sharedSecretsField;
            }
            set
            {
                this.sharedSecretsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=21)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public NameValue[] QaSecrets
        {
            get
            {
                return this.qaSecretsField;
            }
            set
            {
                this.qaSecretsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=22)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public NameValue[] AuthenticationSecrets
        {
            get
            {
                return this.authenticationSecretsField;
            }
            set
            {
                this.authenticationSecretsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=23)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public MachineSecretInfo[] MachineSecrets
        {
            get
            {
                return this.machineSecretsField;
            }
            set
            {
                this.machineSecretsField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=24)]
        public UserPINInfo PIN
        {
            get
            {
                return this.pINField;
            }
            set
            {
                this.pINField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=25)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserOTPInfo[] OTPs
        {
            get
            {
                return this.oTPsField;
            }
            set
            {
                this.oTPsField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=26)]
        public bool OTPAllowed
        {
            get
            {
                return this.oTPAllowedField;
            }
            set
            {
                this.oTPAllowedField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=27)]
        public bool usePolicyForOTPDeliveryEnabled
        {
            get
            {
                return this.usePolicyForOTPDeliveryEnabledField;
            }
            set
            {
                this.usePolicyForOTPDeliveryEnabledField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=28)]
        public System.Nullable<bool> OTPDeliveryEnabled
        {
            get
            {
                return this.oTPDeliveryEnabledField;
            }
            set
            {
                this.oTPDeliveryEnabledField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=29)]
        public UserPVNInfo PVN
        {
            get
            {
                return this.pVNField;
            }
            set
            {
                this.pVNField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=30)]
        public UserPasswordInfo Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=31)]
        public ActivationInfo ActivationInfo
        {
            get
            {
                return this.activationInfoField;
            }
            set
            {
                this.activationInfoField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=32)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserCardInfo[] Cards
        {
            get
            {
                return this.cardsField;
            }
            set
            {
                this.cardsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=33)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserTokenInfo[] Tokens
        {
            get
            {
                return this.tokensField;
            }
            set
            {
                this.tokensField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=34)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserCertificateInfo[] Certificates
        {
            get
            {
                return this.certificatesField;
            }
            set
            {
                this.certificatesField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=35)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserFederationInfo[] Federations
        {
            get
            {
                return this.federationsField;
            }
            set
            {
                this.federationsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=36)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserDigitalIdInfo[] DigitalIds
        {
            get
            {
                return this.digitalIdsField;
            }
            set
            {
                this.digitalIdsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=37)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserSmartCredentialInfo[] SmartCredentials
        {
            get
            {
                return this.smartCredentialsField;
            }
            set
            {
                this.smartCredentialsField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=38)]
        public System.Nullable<UserState> UserState
        {
            get
            {
                return this.userStateField;
            }
            set
            {
                this.userStateField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=39)]
        public string SuspendReason
        {
            get
            {
                return this.suspendReasonField;
            }
            set
            {
                this.suspendReasonField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=40)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public string[] Roles
        {
            get
            {
                return this.rolesField;
            }
            set
            {
                this.rolesField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=41)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public UserLocation[] userLocations
        {
            get
            {
                return this.userLocationsField;
            }
            set
            {
                this.userLocationsField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=42)]
        public bool usePolicyForMaxLocationHistorySize
        {
            get
            {
                return this.usePolicyForMaxLocationHistorySizeField;
            }
            set
            {
                this.usePolicyForMaxLocationHistorySizeField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=43)]
        public System.Nullable<int> maxLocationHistorySize
        {
            get
            {
                return this.maxLocationHistorySizeField;
            }
            set
            {
                this.maxLocationHistorySizeField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=44)]
        public bool usePolicyForCheckVelocity
        {
            get
            {
                return this.usePolicyForCheckVelocityField;
            }
            set
            {
                this.usePolicyForCheckVelocityField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=45)]
        public System.Nullable<bool> checkVelocity
        {
            get
            {
                return this.checkVelocityField;
            }
            set
            {
                this.checkVelocityField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=46)]
        public bool usePolicyForCheckIPAddressInLocationHistory
        {
            get
            {
                return this.usePolicyForCheckIPAddressInLocationHistoryField;
            }
            set
            {
                this.usePolicyForCheckIPAddressInLocationHistoryField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=47)]
        public System.Nullable<bool> checkIPAddressInLocationHistory
        {
            get
            {
                return this.checkIPAddressInLocationHistoryField;
            }
            set
            {
                this.checkIPAddressInLocationHistoryField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=48)]
        public bool usePolicyForExpectedLocations
        {
            get
            {
                return this.usePolicyForExpectedLocationsField;
            }
            set
            {
                this.usePolicyForExpectedLocationsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=49)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public ExpectedLocation[] expectedLocations
        {
            get
            {
                return this.expectedLocationsField;
            }
            set
            {
                this.expectedLocationsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=50)]
        [XmlArrayItem("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public string[] RolesGrantingAccess
        {
            get
            {
                return this.rolesGrantingAccessField;
            }
            set
            {
                this.rolesGrantingAccessField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=51)]
        public string Comments
        {
            get
            {
                return this.commentsField;
            }
            set
            {
                this.commentsField = value;
            }
        }
    }
    
    [GeneratedCode("svcutil", "4.0.30319.1")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(Namespace="urn:entrust.com:ig:adminV8:wsdl")]
    public class ContactInfo
    {
        private bool mappedField;
        private bool hidingMappingField;
        private string contactInfoLabelField;
        private bool contactInfoLabelMappedField;
        private string valueField;
        private bool valueMappedField;
        private string deliveryConfigLabelField;
        private bool deliveryConfigLabelMappedField;
        private bool defaultContactInfoField;
        private bool defaultMappedField;
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public bool mapped
        {
            get
            {
                return this.mappedField;
            }
            set
            {
                this.mappedField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public bool hidingMapping
        {
            get
            {
                return this.hidingMappingField;
            }
            set
            {
                this.hidingMappingField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string contactInfoLabel
        {
            get
            {
                return this.contactInfoLabelField;
            }
            set
            {
                this.contactInfoLabelField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public bool contactInfoLabelMapped
        {
            get
            {
                return this.contactInfoLabelMappedField;
            }
            set
            {
                this.contactInfoLabelMappedField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=4)]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public bool valueMapped
        {
            get
            {
                return this.valueMappedField;
            }
            set
            {
                this.valueMappedField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=6)]
        public string deliveryConfigLabel
        {
            get
            {
                return this.deliveryConfigLabelField;
            }
            set
            {
                this.deliveryConfigLabelField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public bool deliveryConfigLabelMapped
        {
            get
            {
                return this.deliveryConfigLabelMappedField;
            }
            set
            {
                this.deliveryConfigLabelMappedField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        public bool defaultContactInfo
        {
            get
            {
                return this.defaultContactInfoField;
            }
            set
            {
                this.defaultContactInfoField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        public bool defaultMapped
        {
            get
            {
                return this.defaultMappedField;
            }
            set
            {
                this.defaultMappedField = value;
            }
        }
    }
}

#pragma warning restore CS1591
