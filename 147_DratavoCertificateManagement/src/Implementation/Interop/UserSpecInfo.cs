using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Dratavo.CertificateManagement.Implementation.Interop
{
    /// <summary>
    /// User specification policy information
    /// </summary>
    [Serializable]
    [GeneratedCode("svcutil", "4.0.30319.1")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
    public class UserSpecInfo
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public string name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 1)]
        public int maxAliases { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 2)]
        public int maxContactInfoNumber { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 3)]
        public LockoutMode lockoutMode { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 4)]
        public int maxFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 5)]
        public int maxGlobalFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 6)]
        public int maxCertificateFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 7)]
        public int maxExternalFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 8)]
        public int maxGridFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 9)]
        public int maxTokenCRFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 10)]
        public int maxTokenROFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 11)]
        public int maxOTPFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 12)]
        public int maxPasswordFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 13)]
        public int maxQAFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 14)]
        public int maxRBAIPAuthFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 15)]
        public int maxRBAMachineAuthFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 16)]
        public int maxRBACertificateAuthFailures { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 17)]
        public int lockoutTime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 18)]
        public int maxSecretSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 19)]
        public int maxSecretNumber { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 20)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] genericAuthType { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 21)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] enhancedGenericAuthType { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 22)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] machineAuthType { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 23)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] authTypeCanViewSecrets { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 24)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] authTypeCanModifySecrets { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 25)]
        public int maxMachineSecrets { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 26)]
        public int maxMachineSecretsSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 27)]
        public bool machineSecretRequiresMachineNonce { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 28)]
        public bool machineSecretRequiresSequenceNonce { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 29)]
        public int machineSecretRequiresAppData { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 30)]
        public int machineSecretAllowsBadAppData { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 31)]
        public int machineSecretLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 32)]
        public bool failedMachineAuthIncrementsLockout { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 33)]
        public int maxAuthSecrets { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 34)]
        public int maxAuthSecretsSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 35)]
        public int maxQuestions { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 36)]
        public int maxQASize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 37)]
        public int QAChallengeSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 38)]
        public int minQAChallengeSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 39)]
        public int maxQAChallengeSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 40)]
        public bool disableQAChallengeRetention { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 41)]
        public int QAChallengeLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 42)]
        public bool updateLockoutForReplacedQAChallenge { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 43)]
        public int qaDefaultWrongAnswersAllowed { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 44)]
        public int qaMaximumWrongAnswersAllowed { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 45)]
        public bool qaInexactMatchAllowed { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 46)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] OTPCellAlphabet { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 47)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public CellReplacement[] OTPCellReplacements { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 48)]
        public int OTPLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 49)]
        public int OTPLength { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 50)]
        public bool OTPDeliveryEnabled { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 51)]
        public bool OTPAlwaysGenerate { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 52)]
        public bool OTPDynamicRefresh { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 53)]
        public int OTPNumberOutstanding { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 54)]
        public int OTPRefreshThreshold { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 55)]
        public bool ReturnAuthSecretWithChall { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 56)]
        public bool AutoUnassignTokens { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 57)]
        public bool AutoMoveTokens { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 58)]
        public bool disableTokenChallengeRetention { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 59)]
        public int tokenChallengeLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 60)]
        public bool updateLockoutForReplacedTokenChallenge { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 61)]
        public int MaxAllowedTokenSets { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 62)]
        public bool AllowNONEAuthentication { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 63)]
        public bool ConsiderTempPINLast { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 64)]
        public bool StoreLastAuthInfo { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 65)]
        public bool AllowCreateIfDisabledInRepository { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 66)]
        public bool AllowCreateIfExpiredInRepository { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 67)]
        public bool AllowAuthIfDisabledInRepository { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 68)]
        public bool AllowAuthIfExpiredInRepository { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 69)]
        public TransactionSignatureType TransactionSignatureType { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 70)]
        public int TransactionLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 71)]
        public int MaxNumTransactionDetails { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 72)]
        public bool AllowSelfSignedUserCert { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 73)]
        public bool AllowCertNotIssuedByRegisteredCA { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 74)]
        public bool AllowAllRegisteredCAs { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, IsNullable = true, Order = 75)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] AllowedRegisteredCAs { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 76)]
        public string CertificateAuthenticationHashAlg { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 77)]
        public int CertificateAuthenticationChallengeSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 78)]
        public int MaxCertsPerUser { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 79)]
        public bool AutoDeleteUserCerts { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 80)]
        public bool disableCertificateChallengeRetention { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 81)]
        public int certificateChallengeLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 82)]
        public bool updateLockoutForReplacedCertificateChallenge { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 83)]
        public bool AllowAllSmartCredentialDefinitions { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, IsNullable = true, Order = 84)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] AllowedSmartCredentialDefinitions { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 85)]
        public int MaxSmartCredentialsPerUser { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 86)]
        public string SmartCredentialIDPrefix { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, IsNullable = true, Order = 87)]
        public string SmartCredentialTokenVendor { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 88)]
        public bool AutoUnassignSmartCredentials { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 89)]
        public bool AutoMoveSmartCredentials { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 90)]
        public bool AutoRegisterSmartCredentialsToPACS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 91)]
        public bool AutoSuspendSmartCredentialsFromPACS { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 92)]
        public bool AllowSoftwareSmartCredentials { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 93)]
        public bool AllowAllDigitalIdConfigs { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, IsNullable = true, Order = 94)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] AllowedDigitalIdConfigs { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 95)]
        public int MaxDigitalIdsPerUser { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 96)]
        public int MaxClientTypesPerDigitalId { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 97)]
        public bool AutoCancelDigitalIds { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 98)]
        public int UserRegistrationPasswordLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 99)]
        public int MaxFederationsPerUser { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 100)]
        public int MaxNumUserPreferences { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 101)]
        public int MaxSizeUserPreference { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 102)]
        public int PVNLength { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 103)]
        public bool PVNChangeRequiredOnAdminReset { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 104)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] AuthTypesRequiringPVN { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 105)]
        public int numDaysForActivation { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 106)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public AuthenticationType[] ActivationAuthTypes { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 107)]
        public bool checkIPAddressInLocationHistory { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 108)]
        public int maxLocationHistorySize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 109)]
        public int locationHistoryLifetime { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 110)]
        public int maxVelocity { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 111)]
        public bool checkVelocity { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 112)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public CountryInfo[] countryBlacklist { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 113)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public ExpectedLocation[] expectedLocations { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 114)]
        public int maxUserExpectedLocationsSize { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 115)]
        public RBAExpressionList normalReject { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 116)]
        public RBAExpressionList normalAuthenticated { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 117)]
        public RBAExpressionList enhancedReject { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 118)]
        public RBAExpressionList enhancedAuthenticated { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 119)]
        public int ExternalRiskScorePass { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 120)]
        public int ExternalRiskScoreFail { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 121)]
        public bool PerformTransactionDelivery { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 122)]
        public bool SoftTokenPINRequired { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 123)]
        public int SoftTokenOTPLength { get; set; }

        [XmlArray(Form = XmlSchemaForm.Unqualified, Order = 124)]
        [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] rolesGrantingAccess { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 125)]
        public string comment { get; set; }
    }
}
