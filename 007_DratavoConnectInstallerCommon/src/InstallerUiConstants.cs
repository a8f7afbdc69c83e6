using System.Collections.Generic;
using Dratavo.Connect.Common.Certificate.Validation;
using IOPath = System.IO.Path;

namespace Dratavo.Connect.Installer.Common
{
    /// <summary>
    /// Contains constants related to the UI design part of the instller.
    ///
    /// Constants used by the FS module
    /// These constants are included here because we want to have a central place to come and change the UI design
    /// rather than going over multiple FS related files, module.
    ///
    /// Constants used by other installer UI modules - route, hotfix, ...
    /// </summary>
    public class InstallerUiConstants
    {
        public const string PasswordPlaceholder = "PASSWORD PLACEHOLDER";
        /// <summary>
        /// This is a folder name only. DefaultCloneFolderPath joins it to the current working
        /// directory.
        /// </summary>
        public const string DefaultCloneFolderName = "backups";

        /// <summary>
        /// Default path used by the MSAPI restore section to find public key.
        /// </summary>
        public const string DefaultMSAPICertPath = @"C:\Connect\certs";

        /// <summary>
        /// Default file name for exported cert.
        /// </summary>
        public const string DefaultMSAPICertExportName = "connect-token-validation-cert.pem";
        /// <summary>
        /// This is evaluated on every access against the process's current working directory, not
        /// the executable's folder, so changing the working directory moves it. For example, a
        /// working directory of C:\Setup gives C:\Setup\backups.
        /// </summary>
        public static string DefaultCloneFolderPath => IOPath.Combine(System.IO.Directory.GetCurrentDirectory(), DefaultCloneFolderName);

        /// <summary>
        /// Simulator setting keys. Unlike the MQTT keys below, they carry no section prefix and are
        /// plain names.
        /// </summary>
        public const string SimServerAddressConfigName = "ServerAddress";
        public const string SimPortConfigName ="Port";
        public const string SimHttpUserConfigName ="UserName";
        public const string SimHttpPasswordSecuredConfigName = "PasswordSecured";

        /// <summary>
        /// File names for the broker's root CA certificate and the client certificate. A .pfx is a
        /// PKCS#12 container that can carry the private key along with the certificate.
        /// </summary>
        public const string MqttRootFileName = "ca.crt";
        public const string MqttClientFileName = "mqtt-client.pfx";
        /// <summary>
        /// Every MQTT key shares the "mqttServer." prefix, so each one names a setting inside that
        /// section. Renaming the prefix means renaming all of them.
        /// </summary>
        public const string MqttServerAddressConfigName = "mqttServer.mqttServerAddress";
        public const string MqttPortConfigName = "mqttServer.mqttPort";
        /// <summary>
        /// The tenant id has two key spellings, camelCase and underscore, kept as separate
        /// constants. Changing one does not change the other.
        /// </summary>
        public const string MqttTenantIdConfigKey = "mqttServer.tenantId";
        public const string MqttTenantIdConfigKeyUnderscore = "mqttServer.tenant_id";
        public const string MqttUsernameConfigName = "mqttServer.mqttLogin";
        public const string MqttPasswordSecuredConfigName = "mqttServer.mqttPasswordSecured";
        /// <summary>
        /// Each certificate key is followed by a PasswordSecured key built from the same name, the
        /// CA certificate here and the client certificate below. Keep each pair in step when
        /// renaming.
        /// </summary>
        public const string MqttRootCertConfigName = "mqttServer.mqttCaCert";
        public const string MqttRootPasswordSecuredConfigName = "mqttServer.mqttCaCertPasswordSecured";
        public const string MqttClientCertConfigName = "mqttServer.mqttCert";
        public const string MqttClientPasswordSecuredConfigName = "mqttServer.mqttCertPasswordSecured";

        /// <summary>
        /// Contains tuples of CertificateValidationError as key and messageKey(localized message) and captionKey(localized caption) containing fields for 'Certificate' module
        /// </summary>
        public static Dictionary<CertificateValidationError, (string messageKey, string captionKey)> CertValidationErrorMap = new()
        {
            [CertificateValidationError.FileNotFound] = ("Certificate_ImportFileNameBlank_Error", "Certificate_FileNotFound_Title"),
            [CertificateValidationError.FileNotFound] = ("Certificate_ImportFileNotFound_Error", "Certificate_FileNotFound_Title"),
            [CertificateValidationError.PrivateKeyNotPasswordProtected] = ("Certificate2_InvalidPrivateKey_Error", "Certificate_InvalidPrivateKey_Title"),
            [CertificateValidationError.PrivateKeyMissing] = ("Certificate_PrivateKeyNotProtected", "Certificate_VerificationFailed_Title"),
            [CertificateValidationError.CantVerifyX509CertificateChain] = ("Certificate_VerificationFailed_Error", "Certificate_VerificationFailed_Title"),
            [CertificateValidationError.CryptographicException] = ("Certificate2_FileOpen_Error", "Certificate_InvalidPrivateKey_Title"),
            [CertificateValidationError.ThumbprintNotFoundInStore] = ("Certificate2_InvalidCertificate_Error", "Certificate_InvalidPrivateKey_Title"),
            [CertificateValidationError.Expired] = ("Certificate_HasExpired", "Certificate_VerificationFailed_Title"),
            [CertificateValidationError.NotYetValid] = ("Certificate_NotYetValid", "Certificate_VerificationFailed_Title"),
            [CertificateValidationError.LacksBasicConstraintForCertificateSigning] = ("Certificate_LacksCaSigningConstraint", "Certificate_VerificationFailed_Title"),
            [CertificateValidationError.ThumbprintNotFoundInStore] = ("Certificate2_FileOpen_Error", "Certificate_NotFoundThumbprint_Error"),
        };

        /// <summary>
        /// Contains CertificateValidationError as key and messageKey(localized message) for 'Fs_certificates' module
        /// </summary>
        public static Dictionary<CertificateValidationError, string> FsCertValidationErrorMap = new()
        {
            [CertificateValidationError.FileNotFound] = $"Fs_certificates_FileNameBlank",
            [CertificateValidationError.FileNotFound] = $"Fs_certificates_FileNotFound",
            [CertificateValidationError.PrivateKeyNotPasswordProtected] = "Certificate2_InvalidPrivateKey_Error",
            [CertificateValidationError.PrivateKeyMissing] = "Certificate_PrivateKeyNotProtected",
            [CertificateValidationError.CantVerifyX509CertificateChain] = $"Fs_certificates_VerificationFailed",
            [CertificateValidationError.CryptographicException] = $"Fs_certificates_FileOpenError",
            [CertificateValidationError.ThumbprintNotFoundInStore] = "Certificate2_InvalidCertificate_Error",
            [CertificateValidationError.Expired] = "Certificate_HasExpired",
            [CertificateValidationError.NotYetValid] = "Certificate_NotYetValid",
            [CertificateValidationError.LacksBasicConstraintForCertificateSigning] = "Certificate_LacksCaSigningConstraint",
            [CertificateValidationError.ThumbprintNotFoundInStore] = "Fs_certificates_NotFoundThumbprint_Error",
        };

        /// <summary>
        /// Contains tuples of CertificateValidationWarning as key and their respective warning messages.
        /// </summary>
        public static readonly Dictionary<CertificateValidationWarning, (string messageKey, string captionKey, string tooltipKey)> CertValidationWarningMap = new()
        {
            [CertificateValidationWarning.KeyStrengthInsufficient] = ("CertificateWarning_KeyLength_Text", "CertificateWarning_KeyLength_Caption", "CertificateWarningTooltip_KeyLength")
        };

        /// <summary>
        /// Directory name prefix for simulator size outputs.
        /// </summary>
        public static string SimDirPrefix = "Simulators.";

        /// <summary>
        /// Directory name for the simulator settings.
        /// </summary>
        public static string SimSettingsDirName = "Settings";
    }
}
