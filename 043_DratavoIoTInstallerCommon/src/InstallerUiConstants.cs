/*
 * Holds fixed values for the installer UI. These are a marker for a saved password, the default
 * folder for clone backups, and two tables that turn a certificate validation error into text
 * keys. The first table gives each error a pair of keys, and the second gives it a single key.
 */
using System.Collections.Generic;
using System.IO;
using Dratavo.IoT.Common.Certificate.Validation;

namespace Dratavo.IoT.Installer.Common
{
    public class InstallerUiConstants
    {
        public const string PasswordPlaceholder = "PASSWORD PLACEHOLDER"; //This is actually not visible to the users.  When text matches this placeholder, UI code will try to look up the saved password for the current datalink string.

        public const string DefaultCloneFolderName = "backups";

        /// <summary>
        /// Recomputed on every read from the current working directory, so the result moves if that
        /// directory changes. For example, C:\Setup gives C:\Setup\backups.
        /// </summary>
        public static string DefaultCloneFolderPath =>
            Path.Combine(Directory.GetCurrentDirectory(), DefaultCloneFolderName);

        /// <summary>
        /// Ten errors map to pairs, and several errors share the same second key. An error value
        /// not listed here throws KeyNotFoundException when read with the indexer.
        /// </summary>
        public static Dictionary<CertificateValidationError, (string, string)>
            CertValidationErrorMap =
                new Dictionary<CertificateValidationError, (string, string)>
                {
                    [CertificateValidationError.FileNameBlank] = ("Certificate_ImportFileNameBlank_Error", "Certificate_FileNotFound_Title"),
                    [CertificateValidationError.FileNotFound] = ("Certificate_ImportFileNotFound_Error", "Certificate_FileNotFound_Title"),
                    [CertificateValidationError.NotValidRsaCertFile] = ("Certificate2_InvalidPrivateKey_Error", "Certificate_InvalidPrivateKey_Title"),
                    [CertificateValidationError.NoPrivateKeysFound] = ("Certificate_PrivateKeyNotProtected", "Certificate_VerificationFailed_Title"),
                    [CertificateValidationError.NotCorrectPassword] = ("Certificate_VerificationFailed_Error", "Certificate_VerificationFailed_Title"),
                    [CertificateValidationError.FileOpenError] = ("Certificate2_FileOpen_Error", "Certificate_InvalidPrivateKey_Title"),
                    [CertificateValidationError.InvalidCertificate] = ("Certificate2_InvalidCertificate_Error", "Certificate_InvalidPrivateKey_Title"),
                    [CertificateValidationError.Expired] = ("Certificate_HasExpired", "Certificate_VerificationFailed_Title"),
                    [CertificateValidationError.NotValidYet] = ("Certificate_NotYetValid", "Certificate_VerificationFailed_Title"),
                    [CertificateValidationError.LacksCaSigningConstraint] = ("Certificate_LacksCaSigningConstraint", "Certificate_VerificationFailed_Title"),
                };
        /// <summary>
        /// Covers the same ten errors with one key each. Some keys are shared with the first items
        /// in the table above, and others are distinct to this table.
        /// </summary>
        public static Dictionary<CertificateValidationError, string> FsCertValidationErrorMap =
            new Dictionary<CertificateValidationError, string>
            {
                [CertificateValidationError.FileNameBlank] = "Fs_certificates_FileNameBlank",
                [CertificateValidationError.FileNotFound] = "Fs_certificates_FileNotFound",
                [CertificateValidationError.NotValidRsaCertFile] = "Certificate2_InvalidPrivateKey_Error",
                [CertificateValidationError.NoPrivateKeysFound] = "Certificate_PrivateKeyNotProtected",
                [CertificateValidationError.NotCorrectPassword] = "Fs_certificates_VerificationFailed",
                [CertificateValidationError.FileOpenError] = "Fs_certificates_FileOpenError",
                [CertificateValidationError.InvalidCertificate] = "Certificate2_InvalidCertificate_Error",
                [CertificateValidationError.Expired] = "Certificate_HasExpired",
                [CertificateValidationError.NotValidYet] = "Certificate_NotYetValid",
                [CertificateValidationError.LacksCaSigningConstraint] = "Certificate_LacksCaSigningConstraint",
            };
    }
}
